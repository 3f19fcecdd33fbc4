/*
 * Backs the home page: Initialize looks up the customer saved under the CustomerCode preference in
 * the local customer store and shows its name, user and logo, with placeholder text when no record
 * is found. BrowserLinked mirrors whether a SessionToken preference holds a value; it is re-read
 * after a token scan and cleared by the unlink command. Logout replaces the navigation stack with
 * the login page.
 */
using Prism.Navigation;
using GalveTro.Core.Services.Contracts;
using MonkeyCache.FileStore;
using GalveTro.Core.Data;
using GalveTro.Core.Models;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTro.Core.ViewModels
{
    public class HomePageViewModel : ViewModelBase, IInitialize
    {
        #region Properties

        private int _customerId;
        private string _customerCode = string.Empty;
        private string _customerName = string.Empty;
        private string _userName = string.Empty;

        private bool _browserLinked;
        private ImageSource _customerLogo;
        #endregion

        public HomePageViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService, cacheService) { }

        public void Initialize(INavigationParameters parameters)
        {
            var customerRecord = new Data.CustomerRepository().Get(Preferences.Get("CustomerCode", string.Empty));

            // With no matching record, placeholders are shown and CustomerLogo is left unset.
            if (customerRecord == null)
            {
                CustomerId = 0;
                CustomerCode = string.Empty;
                CustomerName = "Your Customer Name";
                UserName = "Your User Name";
            }
            else
            {
                CustomerId = customerRecord.CustomerId;
                CustomerCode = customerRecord.CustomerCode;
                CustomerName = customerRecord.Name;
                UserName = customerRecord.UserName;

                // The lambda is a stream factory, so each image load reads a new MemoryStream over
                // the stored logo bytes starting at position 0.
                CustomerLogo = ImageSource.FromStream(() => new MemoryStream(customerRecord.Logo) { Position = 0 });
            }

            // A missing SessionToken key returns null, which counts as unlinked, as does an empty
            // value.
            BrowserLinked = !string.IsNullOrEmpty(Preferences.Get("SessionToken", null));
        }

        /// <summary>
        /// Only token scans matter here; the link state is re-read from preferences rather than
        /// taken from the scan text.
        /// </summary>
        public void ScanComplete(object s, ScanEventArgs p)
        {
            if (p.Type.Equals(ScanType.Token))
            {
                BrowserLinked = !string.IsNullOrEmpty(Preferences.Get("SessionToken", null));
            }
        }

        public int CustomerId
        {
            get { return _customerId; }
            set { SetProperty(ref _customerId, value); }
        }

        public string CustomerCode
        {
            get { return _customerCode; }
            set { SetProperty(ref _customerCode, value); }
        }

        public string CustomerName
        {
            get { return _customerName; }
            set { SetProperty(ref _customerName, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public bool BrowserLinked
        {
            get { return _browserLinked; }
            set { SetProperty(ref _browserLinked, value); }
        }

        public ImageSource CustomerLogo
        {
            get { return _customerLogo; }
            set { SetProperty(ref _customerLogo, value); }
        }

        public ICommand LogoutCommand => new Command(async () =>
        {
            IsBusy = true;
            await Task.Delay(500);

            // The leading slash makes this an absolute Prism route, replacing the navigation stack
            // so Back cannot return to this page.
            await NavigationService.NavigateAsync("/NavigationPage/LoginPage");
        });

        public ICommand UnlinkBrowserCommand => new Command(() =>
        {
            // BrowserLinked is set to false directly rather than re-read from preferences.
            Preferences.Set("SessionToken", null);
            BrowserLinked = false;
        });
    }
}
