/*
 * Supplies read-only app and device details for binding on an about page. Each getter asks
 * Xamarin.Essentials AppInfo or DeviceInfo at the moment it is read, so nothing is stored in the
 * view model and no change notification is ever raised. The constructor only hands the navigation
 * and cache services to ViewModelBase.
 */
using Prism.Navigation;
using GalveTro.Core.Services.Contracts;
using GalveTro.Core.Services;
using Xamarin.Essentials;

namespace GalveTro.Core.ViewModels
{
    public class AboutPageViewModel : ViewModelBase
    {
        public AboutPageViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService, cacheService) { }

        public string AppVersion => AppInfo.VersionString;

        public string Model
        {
            get
            {
                return DeviceInfo.Model;
            }
        }

        public string Manufacturer
        {
            get
            {
                return DeviceInfo.Manufacturer;
            }
        }

        public string DeviceName
        {
            get
            {
                return DeviceInfo.Name;
            }
        }

        public string Version
        {
            get
            {
                return DeviceInfo.VersionString;
            }
        }

        /// <summary>
        /// Platform, Idiom and DeviceType are not strings, so ToString turns them into display
        /// text.
        /// </summary>
        public string Platform
        {
            get
            {
                return DeviceInfo.Platform.ToString();
            }
        }

        public string Idiom
        {
            get
            {
                return DeviceInfo.Idiom.ToString();
            }
        }

        public string DeviceType
        {
            get
            {
                return DeviceInfo.DeviceType.ToString();
            }
        }
    }
}
