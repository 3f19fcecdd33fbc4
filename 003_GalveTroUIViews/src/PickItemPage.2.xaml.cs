using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalveTro.Core.Jobs;
using MonkeyCache.FileStore;
using GalveTro.Core.Application;

namespace GalveTro.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickItemPage : ContentPage
    {
    }
}
