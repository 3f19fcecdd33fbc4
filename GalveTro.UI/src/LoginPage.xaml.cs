/*
 * Code-behind for the login screen; it only loads the XAML layout.
 */
using GalveTro.Core.ViewModels;
using Xamarin.Forms;

namespace GalveTro.UI.Views
{
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
