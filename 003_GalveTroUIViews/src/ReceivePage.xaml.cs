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

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Scans go to the top page of the main NavigationPage, and the cast throws unless that
            // page's context is a ReceivePageViewModel.
            if (BindingContext != null)
            {
                ((ViewModelBase)BindingContext).OnScanComplete += (s, p) =>
                {
                    ((ReceivePageViewModel)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext).ScanComplete(s, p);
                };
            }
        }
    }
}
