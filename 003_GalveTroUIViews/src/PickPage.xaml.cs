using GalveTro.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PickPage : ContentPage
	{
		public PickPage()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Scans route to the NavigationPage's current page view model; anything other than a
			// PickPageViewModel there makes the casts throw.
			if (BindingContext != null)
			{
				((ViewModelBase)BindingContext).OnScanComplete += (s, p) => ((PickPageViewModel)((ViewModelBase)((BindableObject)((NavigationPage)Application.Current.MainPage).CurrentPage).BindingContext)).ScanComplete(s, p);
			}
		}
	}
}
