// The Android head's part on this machine: starts the phone's stand-in platform and App, prints
// each page's title as it comes on top, and reads standard input line by line. While a confirm or
// the camera waits, a line answers it; any other line is a barcode from the device's scanner.
using System;
using GalveTro.Platform;
using GalveTro.Stubs;
using GalveTro.UI;
using Xamarin.Forms;

namespace GalveTro.Example
{
    static class Program
    {
        static void Main()
        {
            var app = Phone.Start();
            Watch(app);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Watch(app);
            };

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (DeviceInput.TryAnswer(line)) continue;
                try
                {
                    MessagingCenter.Send(app, "ScanBarcode", line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Scan not taken: {ex.Message}");
                }
            }
        }

        static void Watch(App app)
        {
            if (app.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) => ShowTop(app);
                navigation.Popped += (s, e) => ShowTop(app);
                navigation.PoppedToRoot += (s, e) => ShowTop(app);
            }
            ShowTop(app);
        }

        static void ShowTop(App app)
        {
            var page = app.MainPage is NavigationPage navigation ? navigation.CurrentPage : app.MainPage;
            if (page != null) Console.WriteLine($"Page: {page.Title ?? page.GetType().Name}");
        }
    }
}
