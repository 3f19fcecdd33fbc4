/*
 * Base view model shared by the app's pages. It holds page state (title, session token, staff and
 * tote lists with their selections, quantity, busy flag, scan text) and common commands. When a
 * registration is stored, construction starts loading staff and totes and opens a SignalR
 * connection shared by all instances; the Hub methods use that connection to send navigation,
 * reload, tab, grid and dialog actions tagged with the session token. Camera scans go to
 * AutoScanCommand, which picks a scan type from the calling page name and the text, then raises
 * OnScanComplete. GetStaff, GetTotes and Update call the registered API with a bearer token and
 * show failures as alerts.
 */
using Acr.UserDialogs;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Prism.Mvvm;
using Prism.Navigation;
using GalveTro.Core.Data;
using GalveTro.Core.DataModels;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Device = Xamarin.Forms.Device;
using ZXing;
using ZXing.Mobile;
using Result = GalveTro.Core.Models.Result;

namespace GalveTro.Core.ViewModels
{
    /// <summary>
    /// Implements the Prism navigation and teardown hooks as empty virtual methods, so derived view
    /// models override only the ones they need.
    /// </summary>
    public class ViewModelBase : BindableBase, INavigationAware, INavigatedAware, IDestructible
    {
        /// <summary>
        /// Static, so one hub connection is shared by every instance. It stays null until some
        /// instance is constructed while a registration is available.
        /// </summary>
        internal static HubConnection _hubConnection;
        internal ICacheService _cacheService;
        private string _title;
        private string _sessionToken;
        private Registration _registration;
        private ObservableCollection<Staff> _staff = new ObservableCollection<Staff>();
        /// <summary>
        /// Selections start as new empty objects, not null, until a real selection is assigned.
        /// </summary>
        private Staff _selectedStaffMember = new Staff();
        private int _selectedStaffMemberIndex;
        private ObservableCollection<TotePallet> _totePallets = new ObservableCollection<TotePallet>();
        private TotePallet _selectedTotePallet = new TotePallet();
        private int _selectedTotePalletIndex;
        private int _quantity;
        protected INavigationService NavigationService { get; private set; }
        /// <summary>
        /// Raised by AutoScanCommand with the scan text and the type it chose from the page name
        /// and content. One JSON scan can raise it more than once.
        /// </summary>
        public event EventHandler<ScanEventArgs> OnScanComplete;

        public ViewModelBase(INavigationService navigationService, ICacheService cacheService)
        {
            NavigationService = navigationService;
            _cacheService = cacheService;

            // These toast defaults are static, so every construction sets them again and every
            // toast in the app uses them unless it overrides them.
            UserDialogs.ToastConfig.DefaultDuration = TimeSpan.FromSeconds(3); //3 seconds
            UserDialogs.ToastConfig.DefaultPosition = ToastPosition.Top; //[Top, Bottom]
            UserDialogs.ToastConfig.DefaultBackgroundColor = (System.Drawing.Color)Xamarin.Forms.Color.Red;
            UserDialogs.ToastConfig.DefaultActionTextColor = (System.Drawing.Color)Xamarin.Forms.Color.White;

            // Reading Registration here triggers its lazy load from the store by the saved
            // customer code. Without a registration, no loads start and no hub connection is
            // built.
            if (Registration != null)
            {
                // Staff and totes load in parallel on the main thread and are not awaited; the
                // lists fill in later through property change notifications.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await GetStaff();
                });

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await GetTotes();
                });

                // The hub endpoint comes from the API URL: a URL ending in api/mobile ends in
                // ScanHub instead, and a URL without that text is used unchanged.
                var url = Registration.APIUrl.Replace("api/mobile", "ScanHub");

                // Each construction with a registration builds a new connection and replaces the
                // shared one for every instance; the one replaced is stopped and disposed.
                _ = _hubConnection?.DisposeAsync();
                _hubConnection = new HubConnectionBuilder().WithUrl(url).Build();
                // Start is fire-and-forget, so the connection may still be connecting when a Hub
                // method runs. The method then sends nothing, because each one checks for the
                // Connected state.
                _ = _hubConnection.StartAsync();
            }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// When the held value is blank, the getter reads the token saved in Preferences under
        /// SessionToken and keeps it. If none is saved the value stays null, and the next get looks
        /// again.
        /// </summary>
        public string SessionToken
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_sessionToken))
                {
                    _sessionToken = Preferences.Get("SessionToken", null);
                }
                return _sessionToken;
            }
            set { SetProperty(ref _sessionToken, value); }
        }

        /// <summary>
        /// Loaded lazily from the registration store using the CustomerCode preference, or an empty
        /// string if none is set, and kept once non-null. While the store returns null, every get
        /// queries it again. There is no setter, so only a new instance picks up a different
        /// registration.
        /// </summary>
        public Registration Registration
        {
            get
            {
                if (_registration == null)
                {
                    _registration = new RegistrationStore().GetRegistration(Preferences.Get("CustomerCode", string.Empty));
                }
                return _registration;
            }
        }

        public ObservableCollection<Staff> Staff
        {
            get { return _staff; }
            set { SetProperty(ref _staff, value); }
        }

        public Staff SelectedStaffMember
        {
            get { return _selectedStaffMember; }
            set { SetProperty(ref _selectedStaffMember, value); }
        }

        public int SelectedStaffMemberIndex
        {
            get { return _selectedStaffMemberIndex; }
            set { SetProperty(ref _selectedStaffMemberIndex, value); }
        }

        public ObservableCollection<TotePallet> TotePallets
        {
            get { return _totePallets; }
            set { SetProperty(ref _totePallets, value); }
        }

        public TotePallet SelectedTotePallet
        {
            get { return _selectedTotePallet; }
            set { SetProperty(ref _selectedTotePallet, value); }
        }

        public int SelectedTotePalletIndex
        {
            get { return _selectedTotePalletIndex; }
            set { SetProperty(ref _selectedTotePalletIndex, value); }
        }

        public int Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }

        /// <summary>
        /// Empty navigation hooks for derived view models to override.
        /// </summary>
        public virtual void OnNavigatedFrom(INavigationParameters parameters) { }


        public virtual void OnNavigatedTo(INavigationParameters parameters) { }

        public virtual void OnNavigatingTo(INavigationParameters parameters) { }

        /// <summary>
        /// Every Hub method sends only when the shared connection is Connected and a session token
        /// exists; otherwise it returns with no error and no retry. Reading SessionToken first
        /// fills _sessionToken from Preferences if needed, so the field passed to the hub holds the
        /// same value.
        /// </summary>
        public async Task HubNavigate(string action, string parameter)
        {
            if (_hubConnection.State == HubConnectionState.Connected && !string.IsNullOrWhiteSpace(SessionToken))
            {
                await _hubConnection.InvokeAsync("Navigate", _sessionToken, action, parameter);
            }
        }

        /// <summary>
        /// Asks the hub to reload the page for this session. BackToFulfilment calls it before
        /// returning to the navigation root.
        /// </summary>
        public async Task HubReloadPage()
        {
            if (_hubConnection.State == HubConnectionState.Connected && !string.IsNullOrWhiteSpace(SessionToken))
            {
                await _hubConnection.InvokeAsync("Reload", _sessionToken);
            }
        }

        /// <summary>
        /// The tab name and index are sent as strings exactly as given.
        /// </summary>
        public async Task HubSelectTab(string name, string index)
        {
            if (_hubConnection.State == HubConnectionState.Connected && !string.IsNullOrWhiteSpace(SessionToken))
            {
                await _hubConnection.InvokeAsync("SelectTab", _sessionToken, name, index);
            }
        }

        /// <summary>
        /// Sends the grid name and item index as strings for the hub to open that item for editing.
        /// </summary>
        public async Task HubEditGridItem(string name, string index)
        {
            if (_hubConnection.State == HubConnectionState.Connected && !string.IsNullOrWhiteSpace(SessionToken))
            {
                await _hubConnection.InvokeAsync("EditGridItem", _sessionToken, name, index);
            }
        }

        /// <summary>
        /// Sends only the grid name along with the session token.
        /// </summary>
        public async Task HubRefreshGrid(string name)
        {
            if (_hubConnection.State == HubConnectionState.Connected && !string.IsNullOrWhiteSpace(SessionToken))
            {
                await _hubConnection.InvokeAsync("RefreshGrid", _sessionToken, name);
            }
        }

        /// <summary>
        /// Sends the dialog name to close. Like the other Hub methods, it returns once the invoke
        /// completes.
        /// </summary>
        public async Task HubCloseDialog(string name)
        {
            if (_hubConnection.State == HubConnectionState.Connected && !string.IsNullOrWhiteSpace(SessionToken))
            {
                await _hubConnection.InvokeAsync("CloseDialog", _sessionToken, name);
            }
        }

        /// <summary>
        /// Prism teardown hook. Nothing is released here, and the shared hub connection is left
        /// open for other instances.
        /// </summary>
        public virtual void Destroy() { }

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        string _scanResult = string.Empty;
        public string ScanResult
        {
            get { return _scanResult; }
            set { SetProperty(ref _scanResult, value); }
        }

        /// <summary>
        /// Each get creates a new Command. It marks the page busy, waits half a second, asks the
        /// hub to reload, then pops to the navigation root.
        /// </summary>
        public System.Windows.Input.ICommand BackToFulfilment
        {
            get
            {
                return new Command(async () =>
                {
                    IsBusy = true;
                    await Task.Delay(500);
                    await HubReloadPage();
                    await NavigationService.GoBackToRootAsync();
                });
            }
        }

        /// <summary>
        /// Opens a fixed external web address with the device's default handler through
        /// Xamarin.Essentials.
        /// </summary>
        public System.Windows.Input.ICommand OpenWebCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://www.vendor.example"));
                });
            }
        }

        /// <summary>
        /// The command parameter is the calling page's name, which AutoScanCommand uses to classify
        /// the scan. The scanner accepts Data Matrix, every 1D format and QR codes.
        /// </summary>
        public System.Windows.Input.ICommand ScanCommand
        {
            get
            {
                return new Command<string>(async (page) =>
                {
                    var scanner = new MobileBarcodeScanner
                    {
                        UseCustomOverlay = false,
                        TopText = "Hold camera up to barcode",
                        BottomText = "Camera will automatically scan barcode",
                    };

                    var options = new MobileBarcodeScanningOptions
                    {
                        PossibleFormats = new List<BarcodeFormat>
                {
                    BarcodeFormat.DATA_MATRIX,
                    BarcodeFormat.All_1D,
                    BarcodeFormat.QR_CODE
                }
                    };

                    try
                    {
                        // A null result ends the command without raising any event. Any exception
                        // is shown through ScanResult instead of as an alert.
                        var result = await scanner.Scan(options);

                        if (result != null)
                        {
                            AutoScanCommand(page, result.Text);
                        }
                    }
                    catch (Exception ex)
                    {
                        ScanResult = $"Unable to scan: {ex.Message}";
                    }
                });
            }
        }

        /// <summary>
        /// Classifies scan text by its shape and by the calling page, then raises OnScanComplete.
        /// Text containing a brace is treated as JSON and matched on keys near its start. The
        /// checks are separate ifs, so text that matches several of them raises the event once per
        /// match, each time with the same args object carrying its latest Type.
        /// </summary>
        public void AutoScanCommand(string page, string text)
        {
            var data = new ScanEventArgs
            {
                Type = ScanType.General,
                Text = text
            };

            if (text.Contains("{"))
            {
                // A token payload is recognised only on HomePage, by "token" within the first 10
                // lowercased characters; {"Token":" is exactly 10 characters. The token is also
                // saved to Preferences, so later instances read it through SessionToken.
                if (page.Equals("HomePage") && text.Substring(0, Math.Min(10, text.Length)).ToLowerInvariant().Contains("token"))
                {
                    var session = GetObjectFromJson<Session>(text);
                    Preferences.Set("SessionToken", session.Token);
                    SessionToken = session.Token;
                    data.Type = ScanType.Token;
                    OnScanComplete.Invoke(this, data);
                }

                // The first 15 characters cover {"FulfilmentId" exactly, so this key must lead the
                // object. The fulfilment code is published through ScanResult.
                if (page.Equals("FulfilmentPage") && text.Substring(0, Math.Min(15, text.Length)).ToLowerInvariant().Contains("fulfilmentid"))
                {
                    var fulfilment = GetObjectFromJson<Fulfilment>(text);
                    ScanResult = fulfilment.Code;
                    data.Type = ScanType.Fulfilment;
                    OnScanComplete.Invoke(this, data);
                }

                // An item payload is detected by "cde" in the first 10 characters on any page.
                if (text.Substring(0, Math.Min(10, text.Length)).ToLowerInvariant().Contains("cde"))
                {
                    var item = GetObjectFromJson<ItemScan>(text);

                    // On pick pages the code must contain SP, and on receive pages PO, compared in
                    // upper case; otherwise the method returns with no event for this block and
                    // skips the tote check below. Pack pages accept any code, and other pages
                    // raise the event with the type left as set before. For example, cde "PO123"
                    // returns on PickPage but raises GoodsReceiving on ReceivePage.
                    switch (page)
                    {
                        case "PickPage":
                            if (!item.cde.ToUpper().Contains("SP")) return;
                            data.Type = ScanType.PickingSlip;
                            break;

                        case "PickItemPage":
                            if (!item.cde.ToUpper().Contains("SP")) return;
                            data.Type = ScanType.Pick;
                            break;

                        case "ReceivePage":
                            if (!item.cde.ToUpper().Contains("PO")) return;
                            data.Type = ScanType.GoodsReceiving;
                            break;

                        case "ReceiveItemPage":
                            if (!item.cde.ToUpper().Contains("PO")) return;
                            data.Type = ScanType.Receive;
                            break;

                        case "PackPage":
                            data.Type = ScanType.Invoice;
                            break;

                        case "PackItemPage":
                            data.Type = ScanType.Pack;
                            break;
                    }

                    OnScanComplete.Invoke(this, data);
                }

                // Tote payloads map to TotePick or ToteReceive on the item pages. On any other
                // page the event is still raised, with the type left as set before.
                if (text.Substring(0, Math.Min(10, text.Length)).ToLowerInvariant().Contains("tote"))
                {
                    switch (page)
                    {
                        case "PickItemPage":
                            data.Type = ScanType.TotePick;
                            break;

                        case "ReceiveItemPage":
                            data.Type = ScanType.ToteReceive;
                            break;
                    }

                    OnScanComplete.Invoke(this, data);
                }
            }
            else
            {
                // Plain barcodes are published as-is through ScanResult. On FulfilmentPage they are
                // staff badges and raise the event as StaffMember; elsewhere as General.
                ScanResult = text;
                if (page.Equals("FulfilmentPage")) data.Type = ScanType.StaffMember;
                OnScanComplete.Invoke(this, data);
            }
        }

        /// <summary>
        /// The list is cleared and the page marked busy first, then after a half-second pause the
        /// cached list for this customer is read. A cached list is reused only when refresh is
        /// false and its first entry has Id 0, the placeholder this method inserts. Otherwise the
        /// staff list is fetched from the API's getstaff endpoint.
        /// </summary>
        public async Task GetStaff(bool refresh = false)
        {
            IsBusy = true;

            Staff = new ObservableCollection<Staff>();

            await Task.Delay(500);

            try
            {
                Staff = _cacheService.GetValue<ObservableCollection<Staff>>($"Staff-{Registration.CustomerCode}", false);

                if (refresh || Staff == null || !Staff[0].Id.Equals(0))
                {
                    var httpClientService = new HttpClientService();
                    var authorizationHeaders = new Dictionary<string, string> { { "Authorization", $"Bearer {Registration.APIToken}" } };
                    var response = await httpClientService.GetAsync<Personnel>(null, Registration.APIUrl, "getstaff", authorizationHeaders);

                    if (response.IsSuccess)
                    {
                        if (string.IsNullOrWhiteSpace(response.Data.Error))
                        {
                            Staff = response.Data.Staff;
                            // This index-0 entry with Id 0 and an empty code and name is the
                            // marker the cache check above looks for, so a list cached here is
                            // reused on the next call.
                            Staff.Insert(0, new Staff { Id = 0, Code = string.Empty, Name = string.Empty });

                            // Only a successful, error-free response is cached, so a failed call
                            // leaves the cache as it was.
                            _cacheService.SetValue($"Staff-{Registration.CustomerCode}", Staff, 1);

                            IsBusy = false;
                        }
                        else
                        {
                            // An Error text in an otherwise successful response is shown as an
                            // alert, and Staff keeps whatever was read from the cache.
                            await UserDialogs.Instance.AlertAsync(response.Data.Error, "Staff Error");
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(response.Message, "Staff Error");
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is shown in place of the outer one when it exists.
                var message = ex.Message;
                if (ex.InnerException != null)
                    message = ex.InnerException.Message;
                await UserDialogs.Instance.AlertAsync(message, "Staff Error");
            }

            // Busy is cleared on every path, including after an alert or an exception.
            IsBusy = false;
        }

        /// <summary>
        /// With a referenceId the cache read is skipped, so TotePallets stays empty, the count
        /// check forces an API call, and the request is filtered by ReferenceId. Without one, the
        /// cached full list is reused when its first entry is the Id 0 placeholder. For example,
        /// GetTotes(42) sends ReferenceId=42 and always calls the API.
        /// </summary>
        public async Task GetTotes(int? referenceId = null)
        {
            IsBusy = true;

            TotePallets = new ObservableCollection<TotePallet>();

            Dictionary<string, string> parameters = null;

            await Task.Delay(500);

            try
            {
                if (referenceId != null)
                {
                    parameters = new Dictionary<string, string> { { "ReferenceId", $"{referenceId}" } };
                }
                else
                {
                    TotePallets = _cacheService.GetValue<ObservableCollection<TotePallet>>($"TotePallets-{Registration.CustomerCode}", false);
                }

                // An empty cached list also triggers a fetch, so the index check after it is
                // reached only when the list has entries.
                if (TotePallets == null || TotePallets.Count.Equals(0) || !TotePallets[0].Id.Equals(0))
                {
                    var httpClientService = new HttpClientService();
                    var authorizationHeaders = new Dictionary<string, string> { { "Authorization", $"Bearer {Registration.APIToken}" } };
                    var response = await httpClientService.GetAsync<Tote>(parameters, Registration.APIUrl, "gettotes", authorizationHeaders);

                    if (response.IsSuccess)
                    {
                        if (string.IsNullOrWhiteSpace(response.Data.Error))
                        {
                            TotePallets = response.Data.Totes;
                            // The placeholder has Id 0, an empty name and is marked active; the
                            // cache check above depends on its Id.
                            TotePallets.Insert(0, new TotePallet { Id = 0, Name = string.Empty, IsActive = true });

                            // Only the full list is cached; a filtered one is kept by this
                            // instance alone.
                            if (referenceId == null)
                                _cacheService.SetValue($"TotePallets-{Registration.CustomerCode}", TotePallets, 1);

                            IsBusy = false;
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(response.Data.Error, "Totes Error");
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(response.Message, "Totes Error");
                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                    message = ex.InnerException.Message;
                await UserDialogs.Instance.AlertAsync(message, "Totes Error");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Sends one field change for a record to the API's update endpoint as query parameters,
        /// along with the stored customer's user name. A transport failure, an error status in the
        /// reply or an exception is shown as an alert; success is silent.
        /// </summary>
        public async Task Update(string id, string table, string field, string value, string userEmail = null)
        {
            try
            {
                var customer = new CustomerRepository().Get(Preferences.Get("CustomerCode", string.Empty));

                // For LockedBy, the value "Release" in any case is sent as an empty string, and
                // any other value is replaced by the customer's user name. For example, value
                // "lock" becomes the user name.
                if (field.Equals("LockedBy", StringComparison.InvariantCultureIgnoreCase))
                {
                    value = value.Equals("Release", StringComparison.InvariantCultureIgnoreCase) ? string.Empty : customer.UserName;
                }

                var httpClientService = new HttpClientService();
                var parameters = new Dictionary<string, string> { { "id", id }, { "user", customer.UserName }, { "table", table }, { "field", field }, { "value", value }, { "userEmail", userEmail } };
                var authorizationHeaders = new Dictionary<string, string> { { "Authorization", $"Bearer {Registration.APIToken}" } };
                var response = await httpClientService.GetAsync<Result>(parameters, Registration.APIUrl, "update", authorizationHeaders);

                if (response.IsSuccess)
                {
                    if (response.Data.Status.Equals("error", StringComparison.InvariantCultureIgnoreCase))
                    {
                        await UserDialogs.Instance.AlertAsync(response.Data.Message, "Update Error");
                    }
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(response.Message, "Update Error");
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                    message = ex.InnerException.Message;
                await UserDialogs.Instance.AlertAsync(message, "Update Error");
            }
        }

        /// <summary>
        /// Wraps Newtonsoft deserialization of scanned JSON into the requested type. The new()
        /// constraint requires a parameterless constructor.
        /// </summary>
        internal K GetObjectFromJson<K>(string text) where K : new ()
        {
            return JsonConvert.DeserializeObject<K>(text);
        }
    }

    /// <summary>
    /// Carries one scan to OnScanComplete handlers: the raw scanned text and the type
    /// AutoScanCommand assigned to it.
    /// </summary>
    public class ScanEventArgs : EventArgs
    {
        public ScanType Type { get; set; }
        public string Text { get; set; }
    }
}
