/*
 * Code-behind for the fulfilment page: once its binding context is set, the page routes its view
 * model's scan events to that view model's ScanComplete.
 */
using GalveTro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FulfilmentPage : ContentPage
    {
        public FulfilmentPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Scans made on this tab go to its own view model.
            if (BindingContext != null)
            {
                ((ViewModelBase)BindingContext).OnScanComplete += (s, p) => ((FulfilmentPageViewModel)s).ScanComplete(s, p);
            }
        }
    }
}
