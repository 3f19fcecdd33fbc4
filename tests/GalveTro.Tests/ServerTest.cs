using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using GalveTro.Server;
using Microsoft.AspNetCore.Builder;

namespace GalveTro.Tests
{
    /// <summary>
    /// Runs a server stand-in of the test's own, with fresh seed data, where the app is told to
    /// find it.
    /// </summary>
    public abstract class ServerTest : AppTest
    {
        const int Port = 5091;
        protected const string ApiUrl = "http://127.0.0.1:5091/api/mobile";
        protected readonly State Server;
        readonly WebApplication _server;

        /// <summary>
        /// Runs once when the test assembly loads, so the variable is already set when the app
        /// first reads it in any test.
        /// </summary>
        [ModuleInitializer]
        internal static void PointAppAtServer() => Environment.SetEnvironmentVariable("GALVETRO_AUTH_URL", $"http://127.0.0.1:{Port}/api/auth");

        protected ServerTest()
        {
            (_server, Server) = StandInServer.Build(Port, "Bearer <API_AUTH_TOKEN>", Path.Combine(AppContext.BaseDirectory, "seed.json"));
            // The constructor cannot await, so it blocks until the server is listening; a test can
            // call the API as soon as it starts.
            _server.StartAsync().GetAwaiter().GetResult();
        }

        protected static Dictionary<string, string> Bearer(string token) => new Dictionary<string, string> { { "Authorization", $"Bearer {token}" } };

        public override void Dispose()
        {
            // The server is stopped and disposed before the base cleanup, freeing the fixed port
            // for the next test's server; tests run one at a time.
            _server.StopAsync().GetAwaiter().GetResult();
            _server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            base.Dispose();
        }
    }
}
