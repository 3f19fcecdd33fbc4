using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveTro.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiveItemPage : ContentPage
    {
        /// <summary>
        /// Page's item list binds to the page BindingContext; rows reach its
        /// GoodsReceivingItemCommand.
        /// </summary>
        public ReceiveItemPage()
        {
            // Compiled XAML; must run before anything touches goodsreceivingitems.
            InitializeComponent();
        }
    }
}
