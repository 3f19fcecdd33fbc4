/*
 * Backs a login screen that lists the saved registrations and runs the requests that act on the
 * chosen one. Initialize loads the registrations from RegistrationStore, sets the four count
 * flags, preselects the first entry and fills the credential fields from it. Refresh and
 * Unregister post a device description to the fixed authentication endpoint and then reload the
 * store. Login posts the credentials to the selected registration's own API, then saves them and
 * the returned customer details before navigating to the main page. All three network commands
 * read the shared _selectedRegistration and hold IsBusy true while they run.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using GalveTro.Core.Data;
using GalveTro.Core.DataModels;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalveTro.Core.ViewModels
{
    public class LoginPageViewModel : ViewModelBase, IInitialize
    {
        /// <summary>
        /// Starts at zero. Initialize forces it to -1 so that the next assignment through the
        /// property is seen as a change.
        /// </summary>
        private int _selectedRegistrationIndex;
        // Whether there's a listed registration or not 
        private bool _hasRegistration;
        /// <summary>
        /// These are recomputed from the collection count. With 0 entries only HasNoRegistration is
        /// true; with 1, HasRegistration and HasSingleRegistration are true; with 3,
        /// HasRegistration and HasMultipleRegistrations are true.
        /// </summary>
        private bool _hasNoRegistration;
        private bool _hasSingleRegistration;
        private bool _hasMultipleRegistrations;
        // Login Properties
        private string _userEmail;
        private string _password;
        private string _userName;
        // Registration Properties
        private ObservableCollection<Registration> _registrations = new ObservableCollection<Registration>();
        /// <summary>
        /// Starts as an empty Registration rather than null. When the store holds no entries, the
        /// commands read this object's default fields.
        /// </summary>
        private Registration _selectedRegistration = new Registration();

        /// <summary>
        /// Passes both services to the base class and sets no state of its own.
        /// </summary>
        public LoginPageViewModel(INavigationService navigationService, ICacheService cacheService)
            :base(navigationService, cacheService)
        {
        }

        /// <summary>
        /// Get registrations on intialize
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            // Clears these three preference keys each time the page is initialized. Login later
            // writes the separate key "CustomerCode".
            Preferences.Remove("CompanyCode");
            Preferences.Remove("UserEmail");
            Preferences.Remove("Password");

            // Writes the field directly because the property setter rejects negative values.
            // Without this reset, a repeated Initialize that left the index at 0 would make the
            // setter below skip its work.
            _selectedRegistrationIndex = -1;

            // Get registrations
            var store = new RegistrationStore();
            // Replaces the whole collection through the setter, so bindings receive a change
            // notification.
            Registrations = store.GetRegistrations();

            HasRegistration = _registrations.Count > 0;
            HasNoRegistration = _registrations.Count.Equals(0);
            HasSingleRegistration = _registrations.Count.Equals(1);
            HasMultipleRegistrations = _registrations.Count > 1;

            // With an empty store nothing is preselected. SelectedRegistration then keeps its
            // previous value, and the credential fields are left untouched.
            if (Registrations.Count > 0)
            {
                // The setter already loads SelectedRegistration from this index. The next line
                // assigns the same item again.
                SelectedRegistrationIndex = 0;
                SelectedRegistration = Registrations[_selectedRegistrationIndex];
                // Null credentials become empty strings, so the entry fields never show null.
                // Login's whitespace checks still reject these empty values.
                UserEmail = SelectedRegistration.UserEmail ?? string.Empty;
                Password = SelectedRegistration.Password ?? string.Empty;

                // Raises these two notifications again, whether or not the SetProperty calls above
                // detected a change.
                OnPropertyChanged(nameof(HasSingleRegistration));
                OnPropertyChanged(nameof(HasMultipleRegistrations));
            }
        }

        #region Properties

        // Registrations
        public ObservableCollection<Registration> Registrations
        {
            get { return _registrations; }
            set { this.SetProperty(ref _registrations, value); }
        }
        public int SelectedRegistrationIndex
        {
            get { return _selectedRegistrationIndex; }
            // Ignores a repeated value and any negative value, so the index and the selection keep
            // their last state. A new index must be below Registrations.Count, otherwise the
            // indexer throws. For example, value 2 with three entries selects the third.
            set {
				if (_selectedRegistrationIndex != value && value > -1)
				{
					this.SetProperty(ref _selectedRegistrationIndex, value);
					SelectedRegistration = Registrations[_selectedRegistrationIndex];
				}
			}
        }
        public Registration SelectedRegistration
        {
            get { return _selectedRegistration; }
            // Can be set without touching the index. The commands therefore set both themselves to
            // keep the two in step.
            set { this.SetProperty(ref _selectedRegistration, value); }
        }

        public bool HasRegistration
        {
            get { return _hasRegistration; }
            set { this.SetProperty(ref _hasRegistration, value); }
        }
        public bool HasNoRegistration
        {
            get { return _hasNoRegistration; }
            set { this.SetProperty(ref _hasNoRegistration, value); }
        }

        public bool HasSingleRegistration
        {
            get { return _hasSingleRegistration; }
            set { this.SetProperty(ref _hasSingleRegistration, value); }
        }

        public bool HasMultipleRegistrations
        {
            get { return _hasMultipleRegistrations; }
            set { this.SetProperty(ref _hasMultipleRegistrations, value); }
        }

        // Login
        public string UserEmail
        {
            get { return _userEmail; }
            // Bound to the login entry. LoginCommand reads the backing field directly.
            set { this.SetProperty(ref _userEmail, value); }
        }

        public string Password
        {
            get { return _password; }
            set { this.SetProperty(ref _password, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { this.SetProperty(ref _userName, value); }
        }

        #endregion

        #region Commands

        // Create new registration
        public ICommand RegisterCommand
        {
            // Each read builds a new Command. The leading slash makes the navigation absolute in
            // Prism, so the register page replaces the current stack.
            get
            {
                return new Command(async () => {
                    await NavigationService.NavigateAsync("/NavigationPage/RegisterPage");
                });
            }
        }

        // Refresh registration
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // IsBusy is raised before a fixed 500 ms pause that comes ahead of every
                    // request in these commands.
                    IsBusy = true;
                    await Task.Delay(500);
                    try
                    {
                        // Describes this install to the server using Xamarin.Essentials DeviceInfo
                        // and an application id from the platform IIdentityService. CustomerCode
                        // ties the request to the selected registration.
                        var device = new Models.Device
                        {
                            CustomerCode = _selectedRegistration.CustomerCode,
                            DeviceUniqueId = DependencyService.Get<IIdentityService>().ApplicationId(),
                            Model = DeviceInfo.Model,
                            Manufacturer = DeviceInfo.Manufacturer,
                            Name = DeviceInfo.Name,
                            Version = DeviceInfo.VersionString,
                            Platform = DeviceInfo.Platform.ToString(),
                            Idiom = DeviceInfo.Idiom.ToString(),
                            Type = DeviceInfo.DeviceType.ToString()
                        };

                        var httpClientService = new HttpClientService();
                        var headers = new Dictionary<string, string>();
                        // The constant token is sent as it stands, without the "Bearer " prefix
                        // that LoginCommand adds.
                        headers.Add("Authorization", Core.Constants.APIAuthToken);

                        // There are two failure levels. IsSuccess false reports response.Message,
                        // while a successful response whose Data.Error has text reports that
                        // server error instead.
                        var response = await httpClientService.PostRequestAsync<Models.Device, Registration>(device, null, Core.Constants.APIAuthUrl, "refresh", headers);

                        if (response.IsSuccess)
                        {   
                            if (string.IsNullOrWhiteSpace(response.Data.Error))
                            {
                                // Stamps the returned registration with the local customer code,
                                // so the lookup below finds it by the same code.
                                response.Data.CustomerCode = _selectedRegistration.CustomerCode;

                                var store = new RegistrationStore();
                                await store.Update(response.Data);
                                Registrations = store.GetRegistrations();
                                // First throws when no reloaded entry has this code. The catch
                                // block turns that exception into a Refresh Error alert.
                                SelectedRegistration = Registrations.First(r => r.CustomerCode.Equals(response.Data.CustomerCode));
                                // Passing the index through the setter reassigns the same item
                                // when the index changes. It does nothing when the index is the
                                // same as before.
                                SelectedRegistrationIndex = Registrations.IndexOf(SelectedRegistration);
                            }
                            else
                            {
                                await UserDialogs.Instance.AlertAsync(response.Data.Error, "Refresh Error");

                            }
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync("Unable to refresh device - " + response.Message, "Refresh Error");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Shows the inner exception's message when one exists, and otherwise the
                        // outer one. Only one level is unwrapped.
                        if (ex.InnerException == null)
                        {
                            await UserDialogs.Instance.AlertAsync(ex.Message, "Refresh Error");
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(ex.InnerException.Message, "Refresh Error");
                        }
                    }

                    // Reached after success, after an alert and after a caught exception, because
                    // the catch block handles every exception.
                    IsBusy = false;
                });
            }
        }

        // Unregister selected device
        public ICommand UnregisterCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Answering No returns before IsBusy is set or any request is sent.
                    var confirmUnregister = await UserDialogs.Instance.ConfirmAsync($"Are you sure you wish to unregister {_selectedRegistration.Name} ?", "Unregister", "Yes", "No");

                    if (!confirmUnregister)
                        return;

                    IsBusy = true;
                    await Task.Delay(500);
                    try
                    {
                        var device = new Models.Device
                        {
                            CustomerCode = _selectedRegistration.CustomerCode,
                            DeviceUniqueId = DependencyService.Get<IIdentityService>().ApplicationId(),
                            Model = DeviceInfo.Model,
                            Manufacturer = DeviceInfo.Manufacturer,
                            Name = DeviceInfo.Name,
                            Version = DeviceInfo.VersionString,
                            Platform = DeviceInfo.Platform.ToString(),
                            Idiom = DeviceInfo.Idiom.ToString(),
                            Type = DeviceInfo.DeviceType.ToString()
                        };

                        var httpClientService = new HttpClientService();
                        var headers = new Dictionary<string, string>();
                        headers.Add("Authorization", Core.Constants.APIAuthToken);

                        var response = await httpClientService.PostRequestAsync<Models.Device, Registration>(device, null, Core.Constants.APIAuthUrl, "unregister", headers);

                        // The local entry is removed whenever the transport succeeds. Any
                        // Data.Error text is shown only after the removal and reload.
                        if (response.IsSuccess)
                        {
                            var store = new RegistrationStore();
                            await store.Remove(_selectedRegistration);

                            Registrations = store.GetRegistrations();

                            // With no registrations left, the user is sent straight to the
                            // register page.
                            if (Registrations.Count.Equals(0))
                            {
                                await NavigationService.NavigateAsync("/NavigationPage/RegisterPage");
                            }
                            else
                            {
                                // Writes the field through SetProperty, bypassing the index
                                // setter's unchanged check. If the index was already 0, the setter
                                // would skip the change and leave the removed item selected; the
                                // next line selects the new first entry explicitly.
                                this.SetProperty(ref _selectedRegistrationIndex, 0);
                                SelectedRegistration = Registrations[_selectedRegistrationIndex];
                                // HasRegistration and HasNoRegistration are not recomputed here.
                                // At this point the count is at least one, so their values from
                                // Initialize still match.
                                HasSingleRegistration = Registrations.Count.Equals(1);
                                HasMultipleRegistrations = Registrations.Count > 1;
                            }
                            
                            if (!string.IsNullOrWhiteSpace(response.Data.Error))
                            {
                                await UserDialogs.Instance.AlertAsync(response.Data.Error, "Unregister Error");
                            }
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync("Failed to unregister - " + response.Message, "Unregister Error");
                        }
                    }
                    catch(Exception ex)
                    {
                        if (ex.InnerException == null)
                        {
                            await UserDialogs.Instance.AlertAsync(ex.Message, "Unregister Error");
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(ex.InnerException.Message, "Unregister Error");
                        }
                    }
                    
                    IsBusy = false;
                });
            }
        }

        // Login
        public ICommand LoginCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Whitespace-only input counts as empty. Validation failures show a toast and
                    // return before IsBusy is set.
                    if (string.IsNullOrWhiteSpace(_userEmail))
                    {
                        UserDialogs.Instance.Toast("Please enter a Username / Email");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(_password))
                    {
                        UserDialogs.Instance.Toast("Please enter a Password");
                        return;
                    }

                    IsBusy = true;
                    await Task.Delay(500);
                    try
                    {
                        var httpClientService = new HttpClientService();
                        var headers = new Dictionary<string, string>();
                        // Uses the selected registration's own token with a "Bearer " prefix.
                        // Refresh and Unregister instead send the fixed constant.
                        headers.Add("Authorization", "Bearer " + _selectedRegistration.APIToken);
                        var request = new AuthenticateRequest
                        {
                            Username = _userEmail,
                            Password = _password
                        };

                        // Sends the credentials to the selected registration's own APIUrl and
                        // expects a Customer in reply.
                        var response = await httpClientService.PostRequestAsync<AuthenticateRequest, Customer>(request, null, _selectedRegistration.APIUrl, "authenticate", headers);

                        if (response.IsSuccess)
                        {
                            if (string.IsNullOrWhiteSpace(response.Data.Error))
                            {   
                                // Set shortcut to remember login to the selected customer
                                Preferences.Set("CustomerCode", _selectedRegistration.CustomerCode);

                                // Update registration with username and password
                                _selectedRegistration.UserEmail = _userEmail;
                                // The entered credentials are copied onto the registration and
                                // persisted. The next Initialize then prefills them.
                                _selectedRegistration.Password = _password;

                                var store = new RegistrationStore();
                                await store.Update(_selectedRegistration);

                                var repo = new CustomerRepository();
                                // Customer records are looked up by customer code. A missing
                                // record is created with the Id from the response; an existing one
                                // keeps its CustomerId and only has Name, UserName and Logo
                                // refreshed.
                                var customer = repo.Get(_selectedRegistration.CustomerCode);
                                if(customer == null)
                                {
                                    var _customer = new CustomerRecord
                                    {
                                        CustomerCode = _selectedRegistration.CustomerCode,
                                        CustomerId = response.Data.Id,
                                        Name = response.Data.Name,
                                        UserName = response.Data.UserName,
                                        Logo = response.Data.Logo
                                    };
                                    repo.Create(_customer);
                                }
                                else
                                {
                                    customer.Name = response.Data.Name;
                                    customer.UserName = response.Data.UserName;
                                    customer.Logo = response.Data.Logo;
                                    repo.Update(customer);
                                }
                                
                                // Cleared before navigating away. It is cleared again below once
                                // navigation returns.
                                IsBusy = false;
                                await NavigationService.NavigateAsync("/NavigationPage/MainPage");
                            }
                            else
                            {
                                await UserDialogs.Instance.AlertAsync(response.Data.Error, "Login Error");
                            }
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(response.Message, "Login Error");
                        }
                    }
                    catch(Exception ex)
                    {
                        // Uses the same message choice as the other commands: the inner
                        // exception's message if present, otherwise the outer one.
                        if(ex.InnerException == null)
                        {
                            await UserDialogs.Instance.AlertAsync(ex.Message, "Login Error");
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(ex.InnerException.Message, "Login Error");
                        }
                    }
                    
                    // Runs after every path that passed validation, including the successful
                    // navigation above.
                    IsBusy = false;
                });
            }
        }
        #endregion
    }
}
