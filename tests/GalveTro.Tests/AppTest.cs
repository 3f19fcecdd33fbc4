using System;
using System.IO;
using System.Threading.Tasks;
using GalveTro.Platform;
using GalveTro.UI;
using Prism.Navigation;
using Xamarin.Forms;

namespace GalveTro.Tests
{
    /// <summary>
    /// Starts App through the phone's stand-in, as the host does, and reads what it writes.
    /// </summary>
    public abstract class AppTest : TestData
    {
        readonly StringWriter _output = new StringWriter();
        readonly TextWriter _console = Console.Out;
        protected App App;

        protected AppTest()
        {
            // Pages of earlier tests' apps still subscribe to "ScanBarcode" until collected.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Console.SetOut(TextWriter.Synchronized(_output));
        }

        protected void Start() => App = Phone.Start();

        protected string Output => _output.ToString();

        protected INavigationService Navigation => (INavigationService)App.Container.Resolve(typeof(INavigationService));

        protected Page Top => ((NavigationPage)App.MainPage).CurrentPage;

        protected static async Task Until(Func<bool> condition, string what)
        {
            for (var waited = 0; !condition(); waited += 50)
            {
                if (waited > 15000) throw new TimeoutException(what);
                await Task.Delay(50);
            }
        }

        public override void Dispose()
        {
            Console.SetOut(_console);
            base.Dispose();
        }
    }
}
