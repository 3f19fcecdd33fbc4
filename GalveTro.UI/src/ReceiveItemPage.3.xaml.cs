using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views
{
    public partial class ReceiveItemPage : ContentPage
    {
    }
}
