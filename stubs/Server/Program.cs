// Stand-in for the customer's web API and the paired web page's hub: starts them on 127.0.0.1.
// Settings (appsettings.json, or --Port 5080 on the command line): Port, AuthToken, Seed.
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace GalveTro.Server
{
    static class Program
    {
        static void Main(string[] args)
        {
            var settings = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .AddEnvironmentVariables("GALVETRO_SERVER_")
                .AddCommandLine(args)
                .Build();
            var port = settings.GetValue("Port", 5080);
            var (app, _) = StandInServer.Build(port, settings["AuthToken"], Path.Combine(AppContext.BaseDirectory, settings["Seed"]));
            app.Start();
            Console.WriteLine($"Listening on http://127.0.0.1:{port}");
            app.WaitForShutdown();
        }
    }
}
