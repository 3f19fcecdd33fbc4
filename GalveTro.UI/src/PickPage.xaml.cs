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

			// Scans route to the view model that raised them, this page's own.
			if (BindingContext != null)
			{
				((ViewModelBase)BindingContext).OnScanComplete += (s, p) => ((PickPageViewModel)s).ScanComplete(s, p);
			}
		}
	}
}
