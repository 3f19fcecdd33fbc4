/*
 * Registers this device with a customer registration code. RegisterCommand checks the code, then
 * posts the device's identity and DeviceInfo details to the "register" endpoint with the fixed
 * auth token. On success it saves the returned Registration with the code attached and deletes any
 * local database file named after the code. It then resets navigation to the login page. Any
 * failure ends in an alert and leaves the user on this page. LoginCommand goes straight to the
 * login page.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using System.Threading.Tasks;
using GalveTro.Core.Data;
using GalveTro.Core.Services;
using GalveTro.Core.Models;
using GalveTro.Core.Services.Contracts;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.IO;

namespace GalveTro.Core.ViewModels
{
    public class RegisterPageViewModel : ViewModelBase
    {
        private string _customerCode = string.Empty;

        public RegisterPageViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService, cacheService)
        {
        }

        public string CustomerCode
        {
            get => _customerCode;
            set => SetProperty(ref _customerCode, value);
        }

        public DelegateCommand LoginCommand => new DelegateCommand(async ()  =>
        {
           // The absolute URI replaces the navigation stack instead of pushing onto it.
           await NavigationService.NavigateAsync("/NavigationPage/LoginPage");
        });

        /// <summary>
        /// The Register command.  
        /// </summary>
        public DelegateCommand RegisterCommand => new DelegateCommand(async ()  =>
        {
            // A blank or whitespace-only code only shows a toast; IsBusy is never set.
            if (string.IsNullOrWhiteSpace(CustomerCode))
            {
                UserDialogs.Instance.Toast("Please enter a Customer Registration Code");
                return;
            }

            IsBusy = true;
            await Task.Delay(500);

            try
            {
                // DeviceUniqueId comes from the platform's IIdentityService resolved through
                // DependencyService, and the other fields are read from Xamarin.Essentials
                // DeviceInfo.
                var device = new Models.Device
                {
                    CustomerCode = _customerCode,
                    DeviceUniqueId = DependencyService.Get<IIdentityService>().ApplicationId(),
                    Model = DeviceInfo.Model,
                    Manufacturer = DeviceInfo.Manufacturer,
                    Name = DeviceInfo.Name,
                    Version = DeviceInfo.VersionString,
                    Platform = DeviceInfo.Platform.ToString(),
                    Idiom = DeviceInfo.Idiom.ToString(),
                    Type = DeviceInfo.DeviceType.ToString()
                };

                var httpService = new HttpClientService();
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", Constants.APIAuthToken}
                };

                var result = await httpService.PostRequestAsync<Models.Device, Registration>(device, null, Constants.APIAuthUrl, "register", headers);
                if (result.IsSuccess)
                {
                    if (string.IsNullOrWhiteSpace(result.Data.Error))
                    {
                        //Save data
                        result.Data.CustomerCode = _customerCode;
                        // The customer code is set on the result before saving so the stored
                        // registration carries it.
                        await new RegistrationStore().Add(result.Data);

                        // Delete any stored data which is not need now
                        var dbPath = Path.Combine(FileSystem.AppDataDirectory, $"{_customerCode}.db3");
                        // For example, code "ABC" maps to "ABC.db3" in the app data directory.
                        if (File.Exists(dbPath))
                        {
                            File.Delete(dbPath);
                        }

                        // Exit this page
                        IsBusy = false;
                        // IsBusy is cleared here because the return skips the reset at the end.
                        await NavigationService.NavigateAsync("/NavigationPage/LoginPage");
                        return;
                    }
                    else
                        await UserDialogs.Instance.AlertAsync("Unable to register device - " + result.Data.Error, "Registration Error");
                }
                else
                    await UserDialogs.Instance.AlertAsync("Unable to register device - " + result.Message, "Registration Error");
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when there is one.
                if (ex.InnerException == null)
                    await UserDialogs.Instance.AlertAsync(ex.Message, "Registration Error");
                else
                    await UserDialogs.Instance.AlertAsync(ex.InnerException.Message, "Registration Error");
            }
            IsBusy = false;
        });
    }
}
