/*
 * Relays scans: when a view model is bound, its OnScanComplete event is forwarded to ScanComplete
 * on the view model of the navigation page's current page.
 */
using GalveTro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReceiveItemPage : ContentPage
	{
		public ReceiveItemPage()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A null context is skipped, and the casts below throw InvalidCastException if an
			// object is not of the expected type.
			if (BindingContext != null)
			{
				((ViewModelBase)BindingContext).OnScanComplete += (s, p) =>
				{
					((ReceiveItemPageViewModel)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext).ScanComplete(s, p);
				};
			}
		}
	}
}
