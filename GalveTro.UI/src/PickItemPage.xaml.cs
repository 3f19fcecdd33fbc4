/*
 * Forwards scan results on the pick page: each time a non-null view model is bound, its
 * OnScanComplete event is handed to the sending PickItemPageViewModel's ScanComplete.
 */
using GalveTro.Core.ViewModels;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;



namespace GalveTro.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PickItemPage : ContentPage

    {

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context gets no handler; a non-null context of any type other than
            // ViewModelBase throws here, as does a sender that is not a PickItemPageViewModel.
            if (BindingContext != null)
            {
                ((ViewModelBase)BindingContext).OnScanComplete += (s, p) => ((PickItemPageViewModel)s).ScanComplete(s, p);
            }
        }

    }

}
