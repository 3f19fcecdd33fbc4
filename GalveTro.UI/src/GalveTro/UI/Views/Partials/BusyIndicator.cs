using Xamarin.Forms;

namespace GalveTro.UI.Views.Partials
{
    /// <summary>
    /// A spinner shown while the view model's IsBusy is true.
    /// </summary>
    public class BusyIndicator : ContentView
    {
        public BusyIndicator()
        {
            var spinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = Color.White };
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            this.SetBinding(IsVisibleProperty, "IsBusy");
            Content = spinner;
        }
    }
}
