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
                // Scan results go to the view model that raised them, this page's own.
                vm.OnScanComplete += (s, p) => ((PackPageViewModel)s).ScanComplete(s, p);
            }
        }        
    }
}
