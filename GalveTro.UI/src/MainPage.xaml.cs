using GalveTro.Core.ViewModels;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views
{
    public partial class MainPage : TabbedPage, IDestructible
    {
        public MainPage() : this(0)
        {
        }

        public MainPage(int defaultTab = 0)
        {
            InitializeComponent();

            // Children follow the XAML order: 0 Home, 1 Fulfilment, 2 About.
            CurrentPage = Children[defaultTab];

            // The scanner may send from another thread; the scan is handled on the main thread.
            MessagingCenter.Subscribe<App, string>(this, "ScanBarcode", (sender, message) => Device.BeginInvokeOnMainThread(() =>
            {
                var currentTab = (((Application.Current.MainPage as NavigationPage).RootPage) as TabbedPage).CurrentPage;
                var tab = currentTab.ToString().Replace("GalveTro.UI.Views.", "");

                var topPage = (Application.Current.MainPage as NavigationPage).CurrentPage;
                var page = topPage.ToString().Replace("GalveTro.UI.Views.", "");

                // While MainPage is on top, the selected tab's view model gets the scan. Otherwise
                // the pushed page's view model gets it. Each is passed its own type name.
                if (page.Equals("MainPage", StringComparison.InvariantCultureIgnoreCase))
                    ((ViewModelBase)currentTab.BindingContext).AutoScanCommand(tab, message);
                else
                    ((ViewModelBase)topPage.BindingContext).AutoScanCommand(page, message);
            }));
        }

        /// <summary>
        /// Once the tabs are left for good, their scan handler goes with them.
        /// </summary>
        public void Destroy()
        {
            MessagingCenter.Unsubscribe<App, string>(this, "ScanBarcode");
        }
    }
}
