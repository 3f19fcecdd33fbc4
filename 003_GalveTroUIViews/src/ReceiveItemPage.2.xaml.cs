using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ReceiveItemPage : global::Xamarin.Forms.ContentPage {
    }
}
