using System;
using System.IO;
using System.Linq;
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
            // The app goes away with the test: its tabs stop taking the scanner's barcodes.
            if (App?.MainPage is NavigationPage navigation)
            {
                foreach (var page in navigation.Navigation.NavigationStack.OfType<IDestructible>()) page.Destroy();
            }
            Console.SetOut(_console);
            base.Dispose();
        }
    }
}
