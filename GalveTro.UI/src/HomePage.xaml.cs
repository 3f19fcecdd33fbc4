/*
 * Wires the home screen to its view model: each non-null binding context gets its scan-complete
 * event routed into HomePageViewModel.ScanComplete.
 */
using GalveTro.Core.Services;
using GalveTro.Core.ViewModels;
using Xamarin.Forms;

namespace GalveTro.UI.Views
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                var viewmodel = (ViewModelBase)BindingContext;

                // The event's sender must be a HomePageViewModel, or this cast throws.
                viewmodel.OnScanComplete += (s, p) => { ((HomePageViewModel)s).ScanComplete(s, p); };
            }
        }
    }
}
