/*
 * Starts the app and navigates to the tabbed MainPage. It checks which view model each tab is
 * bound to, and that going back from a page pushed from the Fulfilment tab returns to the same
 * tabs. It also checks that a scanner message reaches the Home tab's view model, both on navigated
 * tabs and on tabs built by hand.
 */
using System.Threading.Tasks;
using GalveTro.Core.ViewModels;
using GalveTro.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace GalveTro.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public async Task TabsGetTheirViewModelsAndBackReachesTheFulfilmentTab()
        {
            Start();
            await Navigation.NavigateAsync("/NavigationPage/MainPage");
            var tabs = Assert.IsType<MainPage>(Top);
            Assert.IsType<HomePageViewModel>(tabs.Children[0].BindingContext);
            Assert.IsType<FulfilmentPageViewModel>(tabs.Children[1].BindingContext);
            Assert.IsType<AboutPageViewModel>(tabs.Children[2].BindingContext);

            // Selecting tab 1 first means PickPage is pushed from the Fulfilment tab, so going
            // back should land on it again.
            tabs.CurrentPage = tabs.Children[1];
            await Navigation.NavigateAsync("PickPage");
            await Navigation.GoBackAsync();
            Assert.Same(tabs, Top);
            // Back makes the Fulfilment tab load its order again; with no registration it says so.
            await Until(() => Output.Contains("Fulfilment Error"), "the Fulfilment tab to reload");
        }

        [Fact]
        public async Task HardwareScanOnHomeTabReachesHomePageViewModel()
        {
            Start();
            await Navigation.NavigateAsync("/NavigationPage/MainPage");
            var home = (HomePageViewModel)((MainPage)Top).Children[0].BindingContext;

            // The scanner message carries JSON with a Token. The Home view model marks the browser
            // as linked and stores the token as the SessionToken preference.
            MessagingCenter.Send(App, "ScanBarcode", "{\"Token\":\"web-7\"}");

            Assert.True(home.BrowserLinked);
            Assert.Equal("web-7", Preferences.Get("SessionToken", null));

            // Tabs made without a tab index take the scanner's barcodes too.
            ((MainPage)Top).Destroy();
            // The replacement MainPage is built directly rather than through navigation, and its
            // Home view model is resolved from the container by hand. The scan below therefore has
            // to reach that new instance through its own subscription.
            var tabs = new MainPage();
            tabs.Children[0].BindingContext = home = (HomePageViewModel)App.Container.Resolve(typeof(HomePageViewModel));
            App.MainPage = new NavigationPage(tabs);
            MessagingCenter.Send(App, "ScanBarcode", "{\"Token\":\"web-8\"}");
            Assert.True(home.BrowserLinked);
        }
    }
}
