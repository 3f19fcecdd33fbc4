using Xamarin.Forms;

using Xamarin.Forms.Xaml;



namespace GalveTro.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PickItemPage : ContentPage

    {

        /// <summary>
        /// Code-behind holds no logic; bindings in the XAML drive the page.
        /// </summary>
        public PickItemPage ()

		{

			// Builds the XAML tree; compiled at build time via XamlCompilation.
			InitializeComponent ();

		}

    }

}
