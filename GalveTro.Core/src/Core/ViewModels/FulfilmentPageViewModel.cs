/*
 * Drives the fulfilment screen: an order is found by a typed or scanned code, fetched from the
 * remote API, saved to the local fulfilment store and shown, after which a selected staff member
 * can start picking, receiving or packing. Scanner events arrive at ScanComplete, which either
 * loads a fulfilment from scanned JSON or selects a staff member and caches that choice per
 * customer. Scans, manual entry and back navigation all load through the GetFulfilment command.
 * Inherited HubNavigate and HubSelectTab calls accompany each stage with a route or tab index, and
 * IsBusy brackets the slow steps.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Navigation;
using GalveTro.Core.Data;
using GalveTro.Core.DataModels;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using MonkeyCache.FileStore;
using Xamarin.Forms;

namespace GalveTro.Core.ViewModels
{
    public class FulfilmentPageViewModel : ViewModelBase, IInitialize
    {
        private string _fulfilmentCode;
        /// <summary>
        /// Starts as an empty Fulfilment rather than null, so Fulfilment.Code can be read before
        /// anything has loaded.
        /// </summary>
        private Models.Fulfilment _fulfilment = new Models.Fulfilment();

        /// <summary>
        /// GetFulfilment switches this to Vertical when the loaded customer name is longer than 30
        /// characters.
        /// </summary>
        private StackOrientation _customerOrientation = StackOrientation.Horizontal;

        public FulfilmentPageViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService, cacheService) { }

        /// <summary>
        /// Resets to an empty fulfilment and sends the hub to its fulfilment selection route with
        /// no argument.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            Fulfilment = new Models.Fulfilment();

            HubNavigate("selection/fulfilment", string.Empty);
        }

        /// <summary>
        /// A fulfilment scan is parsed as JSON and then reloaded from the server by its code; if
        /// parsing throws, the exception is swallowed and the current fulfilment stays as it was. A
        /// staff scan compares the text with each staff code, ignoring case and skipping null
        /// codes; the loop does not stop at a match, so if two codes match, the later one ends up
        /// selected.
        /// </summary>
        public void ScanComplete(object s, ScanEventArgs p)
        {
            if (p.Type == ScanType.Fulfilment)
            {
                try
                {
                    Fulfilment = GetObjectFromJson<Models.Fulfilment>(p.Text);
                    FulfilmentCode = Fulfilment.Code;

                    GetFulfilment.Execute(Fulfilment.Code);
                }
                catch { }
            }

            if (p.Type == ScanType.StaffMember)
            {
                try
                {
                    foreach (Models.Staff staffMember in Staff)
                    {
                        if (staffMember.Code != null && staffMember.Code.Equals(p.Text, StringComparison.InvariantCultureIgnoreCase))
                        {
                            SelectedStaffMember = staffMember;
                            SelectedStaffMemberIndex = Staff.IndexOf(staffMember);
                            // Caches the chosen staff member under a key built from the current
                            // customer code; CloseCommand removes it by the same prefix.
                            _cacheService.SetValue<GalveTro.Core.Models.Staff>("StaffMember-" + Registration.CustomerCode, staffMember, 1);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Only back navigation is handled, such as returning from the pick, receive or pack pages
        /// opened below: the hub returns to tab 0 and the fulfilment is reloaded by its code so
        /// changes made there appear.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                HubSelectTab(".tabstrip", "0");

                GetFulfilment.Execute(Fulfilment.Code);
            }
        }

        public string FulfilmentCode
        {
            get { return _fulfilmentCode; }
            set { SetProperty(ref _fulfilmentCode, value); }
        }

        public Models.Fulfilment Fulfilment
        {
            get { return _fulfilment; }
            set { SetProperty(ref _fulfilment, value); }
        }

        public StackOrientation CustomerOrientation
        {
            get { return _customerOrientation; }
            set { SetProperty(ref _customerOrientation, value); }
        }

        /// <summary>
        /// Each command property builds a new Command every time it is read. Close clears the code,
        /// fulfilment and staff selection, drops this customer's cached staff entries and sends the
        /// hub back to selection.
        /// </summary>
        public ICommand CloseCommand => new Command(async () =>
        {
            IsBusy = true;
            await Task.Delay(500);

            FulfilmentCode = string.Empty;
            Fulfilment = new Models.Fulfilment();
            SelectedStaffMember = new Models.Staff();
            SelectedStaffMemberIndex = 0;
            _cacheService.ClearWhereKeyPrefix("StaffMember-" + Registration.CustomerCode);

            await HubNavigate("selection/fulfilment", string.Empty);

            IsBusy = false;
        });

        /// <summary>
        /// Manual entry path: a blank or whitespace code shows a toast and stops; otherwise the
        /// typed code goes to GetFulfilment.
        /// </summary>
        public ICommand ExecuteGetFulfilment => new Command(() =>
        {
            if (string.IsNullOrWhiteSpace(FulfilmentCode))
            {
                UserDialogs.Instance.Toast("Please enter an Order Number");
                return;
            }

            GetFulfilment.Execute(FulfilmentCode);
        });

        /// <summary>
        /// Clears the current fulfilment first so nothing stale shows during the request. A
        /// successful reply with an empty Error is shown, saved locally and followed by the tote
        /// load; a reply with an Error, a failed request or a thrown exception ends in an alert,
        /// and IsBusy is cleared on each path.
        /// </summary>
        public ICommand GetFulfilment => new Command<string>(async (code) =>
        {
            IsBusy = true;
            Fulfilment = new Models.Fulfilment();
            await Task.Delay(500);

            try
            {
                var client = new HttpClientService();
                // The code goes as a query parameter and the stored API token as a bearer
                // Authorization header.
                var queryString = new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "code", code }
                };
                var headers = new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "Authorization", "Bearer " + Registration.APIToken }
                };

                var response = await client.GetAsync<Models.Fulfilment>(queryString, Registration.APIUrl, "getfulfilment", headers);


                if (response.IsSuccess)
                {
                    if (string.IsNullOrWhiteSpace(response.Data.Error))
                    {
                        Fulfilment = response.Data;

                        // Example: a 31-character customer name gives Vertical, while a
                        // 30-character name stays Horizontal.
                        CustomerOrientation = _fulfilment.CustomerName.Length > 30 ? StackOrientation.Vertical : StackOrientation.Horizontal;

                        FulfilmentRepository fulfilmentRepository = new FulfilmentRepository();
                        // Upserts the local copy keyed by fulfilment code: a new record copies all
                        // header fields, but an existing one only has PONumber,
                        // EstimatedDeliveryDate and Status refreshed, so its other fields keep
                        // their first values.
                        FulfilmentRecord fulfilmentRecord = fulfilmentRepository.Get(response.Data.Code);

                        if (fulfilmentRecord == null)
                        {
                            fulfilmentRecord = new FulfilmentRecord()
                            {
                                FulfilmentId = response.Data.FulfilmentId,
                                QuoteId = response.Data.QuoteId,
                                Code = response.Data.Code,
                                Date = response.Data.Date,
                                CustomerName = response.Data.CustomerName,
                                PONumber = response.Data.PONumber,
                                EstimatedDeliveryDate = response.Data.EstimatedDeliveryDate,
                                Status = response.Data.Status
                            };

                            fulfilmentRepository.Create(fulfilmentRecord);
                        }
                        else
                        {
                            fulfilmentRecord.PONumber = response.Data.PONumber;
                            fulfilmentRecord.EstimatedDeliveryDate = response.Data.EstimatedDeliveryDate;
                            fulfilmentRecord.Status = response.Data.Status;

                            fulfilmentRepository.Update(fulfilmentRecord);
                        }



                        // The hub is moved to the loaded fulfilment's id before tote data is
                        // requested for the same id.
                        await HubNavigate("fulfilment", response.Data.FulfilmentId.ToString());

                        //  get tote data
                        await GetTotes(Fulfilment.FulfilmentId);

                        IsBusy = false;
                        return;
                    }

                    await UserDialogs.Instance.AlertAsync(response.Data.Error, "Fulfilment Error");
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(response.Message, "Fulfilment Error");
                }
            }
            catch(Exception ex)
            {
                // When an inner exception exists, its message replaces the outer one in the alert.
                string err = ex.Message;

                if(ex.InnerException != null)
                {
                    err = ex.InnerException.Message;
                }

                await UserDialogs.Instance.AlertAsync(err, "Fulfilment Error");
            }

            IsBusy = false;
        });

        /// <summary>
        /// Index 0 counts as no staff selected and stops with a toast. Otherwise the hub moves to
        /// tab 1 and PickPage opens with the fulfilment and staff member as parameters; Receive and
        /// Pack below repeat this with tabs 3 and 4.
        /// </summary>
        public ICommand PickCommand => new Command(async () =>
        {
            if (SelectedStaffMemberIndex.Equals(0))
            {
                UserDialogs.Instance.Toast("Please select / scan badge of Staff Member");
                return;
            }

            await HubSelectTab(".tabstrip", "1");
            NavigationParameters navParams = new NavigationParameters
            {
                { "fulfilment", Fulfilment },
                { "selectedStaff", SelectedStaffMember }
            };

            await NavigationService.NavigateAsync("PickPage", navParams);
        });

        public ICommand ReceiveCommand => new Command(async () =>
        {
            if (SelectedStaffMemberIndex.Equals(0))
            {
                UserDialogs.Instance.Toast("Please select / scan badge of Staff Member");
                return;
            }

            await HubSelectTab(".tabstrip", "3");
            NavigationParameters navParams = new NavigationParameters
            {
                { "fulfilment", Fulfilment },
                { "selectedStaff", SelectedStaffMember }
            };

            await NavigationService.NavigateAsync("ReceivePage", navParams);
        });

        public ICommand PackCommand => new Command(async () =>
        {
            if (SelectedStaffMemberIndex.Equals(0))
            {
                UserDialogs.Instance.Toast("Please select / scan badge of Staff Member");
                return;
            }

            await HubSelectTab(".tabstrip", "4");
            NavigationParameters navParams = new NavigationParameters
            {
                { "fulfilment", Fulfilment },
                { "selectedStaff", SelectedStaffMember }
            };


            await NavigationService.NavigateAsync("PackPage", navParams);
        });

        /// <summary>
        /// Reloads the staff list through the inherited GetStaff, passing true.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            await GetStaff(true);
        });

    }
}
