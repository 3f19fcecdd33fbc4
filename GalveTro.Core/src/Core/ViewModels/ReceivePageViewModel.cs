/*
 * Drives a page that lists the goods-receiving vouchers for a fulfilment's quote and opens one for
 * item receiving. Initialize takes the fulfilment and staff member from navigation parameters and
 * queues GetGoodsReceivings, which calls the "getgoodsreceivings" endpoint with the quote id and
 * replaces the GoodsReceivings collection. A voucher reaches GoodsReceivingCommand either from the
 * UI or from ScanComplete, which matches a scanned code to a voucher. The command records the
 * staff member and a lock on the voucher, puts the matching grid row into edit, then navigates to
 * ReceiveItemPage. A back navigation reselects a tab and reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Prism.Navigation;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using GalveTro.UI.Models;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GalveTro.Core.ViewModels
{
    public class ReceivePageViewModel : ViewModelBase, IInitialize
    {
        Fulfilment _fulfilment = new Fulfilment();
        ObservableCollection<GoodsReceiving> _goodsReceivings = new ObservableCollection<GoodsReceiving>();
        GoodsReceiving _selectedGoodsReceiving = new GoodsReceiving();
        Staff _selectedStaffMember = new Staff();

        public ReceivePageViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService, cacheService)
        { 
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Without a "fulfilment" entry the field's initial empty Fulfilment remains, and its
            // QuoteId is what the queued load sends.
            if (parameters["fulfilment"] != null)
            {
                this.Fulfilment = parameters["fulfilment"] as Fulfilment;
            }

            if (parameters.TryGetValue("selectedStaff", out Staff staffMember))
            {
                this.SelectedStaff = staffMember;
            }

            // The load is queued on the main thread so Initialize returns at once; GoodsReceivings
            // and IsBusy are set from there.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Get the Goods Receiving list
                await GetGoodsReceivings(this.Fulfilment.QuoteId);
            });
        }

        /// <summary>
        /// Only GoodsReceiving scans are acted on; the scan text is parsed as JSON into an ItemScan
        /// whose cde value is matched against voucher codes. Any exception, including unparsable
        /// text, is swallowed, so a bad scan does nothing.
        /// </summary>
        public void ScanComplete(object s, ScanEventArgs p)
        {
            if (p.Type.Equals(ScanType.GoodsReceiving))
            {
                try
                {
                    ItemScan scannedItem = GetObjectFromJson<ItemScan>(p.Text);

                    // The first unprocessed voucher with the scanned code is preferred.
                    GoodsReceiving receiving = GoodsReceivings.FirstOrDefault(i => i.Code.Equals(scannedItem.cde) && i.IsProcessed==false);
                    if (receiving == null)
                    {
                        // When every voucher with that code is processed, the highest Revision is
                        // opened instead; for example, processed revisions 1 and 2 give revision
                        // 2.
                        receiving = GoodsReceivings.OrderByDescending(i => i.Revision).FirstOrDefault(i => i.Code.Equals(scannedItem.cde));
                        if(receiving == null)
                        {
                            // The alert is marshalled to the UI thread.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await UserDialogs.Instance.AlertAsync($"Goods Receiving Voucher {scannedItem.cde} could not be found", "Goods Receiving Error");
                            });
                            return;
                        }
                    }

                    GoodsReceivingCommand.Execute(receiving);
                }
                catch 
                {
                }

            }
        }

        /// <summary>
        /// Only a back navigation reselects tab "3" of ".tabstrip" and reloads the list, so changes
        /// made on the next page show here.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                HubSelectTab(".tabstrip", "3");

                await GetGoodsReceivings(this.Fulfilment.QuoteId);
            }
        }



        #region -- Public properties --
        public Fulfilment Fulfilment
        {
            get => _fulfilment;
            set => SetProperty(ref _fulfilment, value);
        }

        public ObservableCollection<GoodsReceiving> GoodsReceivings
        {
            get => _goodsReceivings;
            set => SetProperty(ref _goodsReceivings, value);
        }

        public GoodsReceiving SelectedGoodsReceiving
        {
            get => _selectedGoodsReceiving;
            set => SetProperty(ref _selectedGoodsReceiving, value);
        }

        /// <summary>
        /// The collection is emptied first, so bound views clear while loading, and the 500 ms
        /// delay runs before the request. On success the server's list replaces it. On an API
        /// error, an HTTP failure or an exception, an alert is shown and the list stays empty.
        /// IsBusy is reset on both the success return and the fall-through path.
        /// </summary>
        internal async Task GetGoodsReceivings(int quoteId)
        {
            IsBusy = true;

            GoodsReceivings = new ObservableCollection<GoodsReceiving>();

            await Task.Delay(500);
            try
            {
                var httpService = new HttpClientService();

                var param = new Dictionary<string, string>
                {
                    {"quoteid", quoteId.ToString() }
                };
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", $"Bearer {Registration.APIToken}" }
                };

                var result = await httpService.GetAsync<Receive>(param, Registration.APIUrl, "getgoodsreceivings", headers);
                if (result.IsSuccess)
                {
                    if (string.IsNullOrWhiteSpace(result.Data.Error))
                    {
                        this.GoodsReceivings = result.Data.GoodsReceivings;
                        IsBusy = false;
                        return;
                    }
                    else
                        await UserDialogs.Instance.AlertAsync(result.Data.Error, "Receive Error");
                }
                else
                    await UserDialogs.Instance.AlertAsync(result.Message, "Receive Error");
            }
            catch (Exception ex)
            {
                // The inner exception's message, when present, is shown instead of the outer one.
                string error = ex.Message;
                if (ex.InnerException != null)
                    error = ex.InnerException.Message;
                await UserDialogs.Instance.AlertAsync(error, "Receive Error");
            }
            IsBusy = false;
        }

        /// <summary>
        /// A new Command is built on every get; it reloads the list for the current fulfilment's
        /// quote.
        /// </summary>
        public ICommand RefreshCommand => new Command(async (e) =>
        {
            await GetGoodsReceivings(this.Fulfilment.QuoteId);
        });

        public Staff SelectedStaff
        {
            get => _selectedStaffMember;
            set => SetProperty(ref _selectedStaffMember, value);
        }
        #endregion

        #region -- Command Methods --
        /// <summary>
        /// Expects the GoodsReceiving being opened as its parameter; the cast throws for anything
        /// else. ActionedBy is written with the selected staff name when it is empty, or when a
        /// non-blank staff name differs from it, and the grid is refreshed after each write.
        /// </summary>
        public ICommand GoodsReceivingCommand => new Command(async ( e ) =>
        {
            this.SelectedGoodsReceiving = (GoodsReceiving)e;
            var selectedStaff = this.SelectedStaff;
            // Only an "All Goods Received" or "Cancelled" voucher skips reassignment.
            if (!new[] { "All Goods Received", "Cancelled" }.Contains(this.SelectedGoodsReceiving.Status))
            {
                if (string.IsNullOrWhiteSpace(this.SelectedGoodsReceiving.ActionedBy))
                {
                    await Update(this.SelectedGoodsReceiving.Id.ToString(), "Transaction", "ActionedBy", selectedStaff.Name, null);
                    await HubRefreshGrid("#goods-receiving-grid");
                    await Task.Delay(500);
                }
                else if (!string.IsNullOrWhiteSpace(selectedStaff.Name) && !this.SelectedGoodsReceiving.ActionedBy.Equals(selectedStaff.Name))
                {
                    await Update(this.SelectedGoodsReceiving.Id.ToString(), "Transaction", "ActionedBy", selectedStaff.Name, null);
                    await HubRefreshGrid("#goods-receiving-grid");
                    await Task.Delay(500);
                }
            }

            // Every voucher, whatever its status, is locked as "Device User" before it is opened.
            await Update(this.SelectedGoodsReceiving.Id.ToString(), "Transaction", "LockedBy", "Device User", null);

            int index = GoodsReceivings.IndexOf(this.SelectedGoodsReceiving);
            // The grid index is one-based: the first voucher's IndexOf of 0 is sent as "1", and a
            // voucher not in the list gives -1 and so "0".
            index++;
            await this.HubEditGridItem("#goods-receiving-grid", index.ToString("0"));

            var initParams = new NavigationParameters();
            // ReceiveItemPage receives the voucher and the staff member under these keys.
            initParams.Add("goodsreceiving", this.SelectedGoodsReceiving);
            initParams.Add("selectedStaff", this.SelectedStaff);
            await NavigationService.NavigateAsync("ReceiveItemPage", initParams);

        });
        #endregion
    }
}
