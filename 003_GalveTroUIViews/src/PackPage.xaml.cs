using GalveTro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackPage : ContentPage {
        public PackPage() {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            if (BindingContext != null) {
                var vm = (ViewModelBase)BindingContext;
                // Scan results go to the view model of whichever page is on top of the navigation
                // stack, not necessarily this page's.
                vm.OnScanComplete += (s, p) => ((Xamarin.Forms.Application.Current.MainPage as NavigationPage).CurrentPage.BindingContext as PackPageViewModel).ScanComplete(s, p);
            }
        }        
    }
}
