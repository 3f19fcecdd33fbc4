/*
 * Hosts the receive screen and, once a binding context is set, forwards each scan-complete event
 * to the ScanComplete method of the view model that raised it.
 */
using GalveTro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceivePage : ContentPage
    {
        public ReceivePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The context must derive from ViewModelBase and each event sender must be a
        /// ReceivePageViewModel, or the casts throw InvalidCastException.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Scans go to the view model that raised them, this page's own.
            if (BindingContext != null)
            {
                ((ViewModelBase)BindingContext).OnScanComplete += (s, p) =>
                {
                    ((ReceivePageViewModel)s).ScanComplete(s, p);
                };
            }
        }
    }
}
