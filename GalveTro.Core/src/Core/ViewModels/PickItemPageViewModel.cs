/*
 * Backs the picking screen for one picking slip. Initialize takes the slip and staff member from
 * the navigation parameters and queues a load of the slip's items from "getpickingslipitems".
 * Items are picked in two ways: by scanning item or tote labels in ScanComplete, or by tapping an
 * item to open an edit panel (PickingSlipItemCommand, then ApplyCommand or CloseCommand). Each
 * pick sets QuantityPicked and QuantityOutstanding locally, writes them back with Update and
 * refreshes the hub grid. ProcessCommand checks the picks, posts "processstockpick" and goes back.
 * IsPicking controls the edit panel, and it is closed whenever the items reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation;
using GalveTro.Core.Data;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using GalveTro.UI.Models;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GalveTro.Core.ViewModels
{
    public class PickItemPageViewModel : ViewModelBase, IInitialize
    {
        public PickItemPageViewModel(INavigationService navigationService, ICacheService cacheService
            )
            : base(navigationService, cacheService)
        {

        }

        public void Initialize(INavigationParameters parameters)
        {

            if (parameters["pickingslip"] != null)
            {
                PickingSlip = parameters["pickingslip"] as PickingSlip;
            }

            if (parameters.TryGetValue("selectedStaff", out Staff staff))
            {
                SelectedStaff = staff;
            }

            // Queued on the main thread like the pack screen, so PickingSlip and SelectedStaff
            // must be set before this point. The load also sends SelectedStaff.Email.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetPickingSlipItems(PickingSlip.Id);
            });

        }

        /// <summary>
        /// Handles item label and tote label scans, and only while the slip is unprocessed. A scan
        /// has a single type, so at most one of the two blocks acts.
        /// </summary>
        public void ScanComplete(object s, ScanEventArgs p)
        {

            if (PickingSlip.IsProcessed == false)
            {
                if (p.Type.Equals(ScanType.Pick))
                {
                    try
                    {
                        var item = GetObjectFromJson<ItemScan>(p.Text);

                        // A label whose cde differs from this slip's Code searches with
                        // TransactionId 0 instead of the slip's Id.
                        var id = PickingSlip.Code.Equals(item.cde) ? PickingSlip.Id : 0;

                        // The label must match an item on all six fields exactly: transaction,
                        // part master number, brand, condition, warehouse and bin location.
                        var scannedItem = PickingSlipItems.FirstOrDefault(i => i.TransactionId.Equals(id)
                                                                                           && i.PartMasterNumber.Equals(item.pmn)
                                                                                        && i.Brand.Equals(item.b)
                                                                                        && i.Condition.Equals(item.c)
                                                                                           && i.Warehouse.Equals(item.w)
                                                                                           && i.BinLocation.Equals(item.bl));

                        if (scannedItem == null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Picking Slip Item:" + Environment.NewLine + item.pmn + " " + item.b + " " + item.c + Environment.NewLine + "could not be found...", "Picking Error");
                            });

                            return;
                        }

                        // Nothing is left to pick on this line, so the scan only warns.
                        if (scannedItem.QuantityOutstanding.Equals(0))
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("All Items for: " + Environment.NewLine + scannedItem.PartNumber + " " + scannedItem.Brand + " " + scannedItem.Condition + Environment.NewLine + "has been picked and/or cancelled...", "Picking Warning");
                            });

                            return;
                        }

                        // A "Single" label carries the full quantity and replaces the picked
                        // count; any other label adds to it. For example, with 2 already picked
                        // and a label quantity of 3, a Single label gives 3 and any other label
                        // gives 5.
                        if (scannedItem.LabelType.Equals("Single", StringComparison.InvariantCultureIgnoreCase))
                        {
                            scannedItem.QuantityPicked = item.qty;
                        }
                        else
                        {
                            scannedItem.QuantityPicked += item.qty;
                        }

                        // Outstanding is Available minus Cancelled minus TotalPicked minus Picked;
                        // for example, 10 - 1 - 4 - 3 = 2.
                        scannedItem.QuantityOutstanding = scannedItem.QuantityAvailable - scannedItem.QuantityCancelled - scannedItem.QuantityTotalPicked - scannedItem.QuantityPicked;

                        // The save runs in the background; the reload below waits for it to end,
                        // so it reads the new quantity back.
                        var save = System.Threading.Tasks.Task.Run(async () =>
                        {
                            await Update(scannedItem.Id.ToString(), "TransactionStockPickItem", "QuantityPicked", scannedItem.QuantityPicked.ToString("0"));

                            await HubRefreshGrid("#stock-pick-item-grid");
                        });

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await System.Threading.Tasks.Task.WhenAny(save);
                            await GetPickingSlipItems(PickingSlip.Id);
                        });
                    }
                    catch
                    {

                    }
                }
            }

            if (PickingSlip.IsProcessed == false)
            {
                if (p.Type.Equals(ScanType.TotePick))
                {
                    try
                    {
                        // A tote label carries the tote name in its tote value.
                        var toteScan = GetObjectFromJson<ToteScan>(p.Text);

                        if (toteScan != null)
                        {
                            // While the edit panel is open, a tote scan only fills the panel's
                            // tote choice, which is saved when Apply runs. First throws if no tote
                            // has that name, and the catch then leaves the scan without effect.
                            if (_isPicking)
                            {
                                SelectedTotePallet = TotePallets.First(t => t.Name.Equals(toteScan.tote, StringComparison.InvariantCultureIgnoreCase));
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {

                                    // Waits a second before the prompt is shown.
                                    await System.Threading.Tasks.Task.Delay(1000);

                                    if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Do you wish to assign " + toteScan.tote + " to all items on Picking Slip " + PickingSlip.Code + " # " + PickingSlip.Revision.ToString("0") + "?", "Confirm", "Yes", "No"))
                                    {
                                        // ToteAll is sent with the slip Id rather than an item Id,
                                        // together with the staff email, to assign the tote across
                                        // the whole slip.
                                        await Update(PickingSlip.Id.ToString(), "TransactionStockPickItem", "ToteAll", toteScan.tote, SelectedStaff.Email);

                                        await HubRefreshGrid("#stock-pick-item-grid");

                                        await GetPickingSlipItems(PickingSlip.Id);
                                    }

                                });
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Closes the hub picking slip dialog whenever this page is left.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            HubCloseDialog("#pickingSlipDialog");
        }

        PickingSlip _pickingSlip = new PickingSlip();
        public PickingSlip PickingSlip
        {
            get => _pickingSlip;
            set => SetProperty(ref _pickingSlip, value);
        }

        ObservableCollection<PickingSlipItem> _pickingSlipItems = new ObservableCollection<PickingSlipItem>();
        public ObservableCollection<PickingSlipItem> PickingSlipItems
        {
            get => _pickingSlipItems;
            set => SetProperty(ref _pickingSlipItems, value);
        }

        PickingSlipItem _selectedPickingSlipItem = new PickingSlipItem();
        public PickingSlipItem SelectedPickingSlipItem
        {
            get => _selectedPickingSlipItem;
            set => SetProperty(ref _selectedPickingSlipItem, value);
        }

        /// <summary>
        /// Opens the edit panel for a tapped item. Processed items are ignored, and the panel opens
        /// with the item's current picked quantity.
        /// </summary>
        public ICommand PickingSlipItemCommand
        {
            get
            {
                return new Command((e) =>
                {
                    SelectedPickingSlipItem = (PickingSlipItem)e;

                    if (SelectedPickingSlipItem.IsProcessed == false)
                    {
                        Quantity = SelectedPickingSlipItem.QuantityPicked;

                        // A blank tote gives an empty TotePallet; names match ignoring case, as a
                        // tote scan does. A tote name missing from TotePallets gives none, and the
                        // panel does not open.
                        SelectedTotePallet = String.IsNullOrWhiteSpace(SelectedPickingSlipItem.Tote) ? new TotePallet() : TotePallets.FirstOrDefault(t => t.Name.Equals(SelectedPickingSlipItem.Tote, StringComparison.InvariantCultureIgnoreCase));

                        IsPicking = SelectedTotePallet != null;
                    }
                });
            }
        }

        string _quoteCode;
        public string QuoteCode
        {
            get => _quoteCode;
            set => SetProperty(ref _quoteCode, value);
        }

        bool _canProcess;
        /// <summary>
        /// A processed slip always reports false, whatever value was last stored.
        /// </summary>
        public bool CanProcess
        {
            get
            {
                if (_pickingSlip.IsProcessed)
                {
                    return false;
                }

                return _canProcess;
            }
            set => SetProperty(ref _canProcess, value);
        }

        bool _isPicking;
        public bool IsPicking
        {
            get => _isPicking;
            set => SetProperty(ref _isPicking, value);
        }

        Staff _selectedStaffMember = new Staff();
        public Staff SelectedStaff
        {
            get => _selectedStaffMember;
            set => SetProperty(ref _selectedStaffMember, value);
        }

        /// <summary>
        /// Reloads the slip's items, sending the staff email with the transaction id. It closes the
        /// edit panel and empties the list first, so no stale row can be edited while the request
        /// runs. Errors are shown as "Pick Item Error" alerts.
        /// </summary>
        internal async System.Threading.Tasks.Task GetPickingSlipItems(int transactionId)
        {
            IsBusy = true;
            IsPicking = false;

            PickingSlipItems = new ObservableCollection<PickingSlipItem>();

            await System.Threading.Tasks.Task.Delay(500);

            try
            {

                var client = new HttpClientService();

                var parameters = new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"transactionId", transactionId.ToString()},
                    {"userEmail", SelectedStaff.Email},
                };

                var authHeaders = new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"Authorization", "Bearer " + Registration.APIToken},
                };

                var serviceResponse = await client.GetAsync<PickItem>(parameters, Registration.APIUrl, "getpickingslipitems", authHeaders);

                if (serviceResponse.IsSuccess)
                {
                    if (string.IsNullOrWhiteSpace(serviceResponse.Data.Error))
                    {
                        PickingSlipItems = serviceResponse.Data.PickingSlipItems;
                        IsBusy = false;

                    }
                    else
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(serviceResponse.Data.Error, "Pick Item Error");
                }
                else
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(serviceResponse.Message, "Pick Item Error");
                }
            }
            catch (System.Exception ex)
            {
                // The inner exception's message is preferred when present.
                string message = ex.Message;

                if (ex.InnerException != null)
                {
                    message = ex.InnerException.Message;
                }

                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(message, "Pick Item Error");
            }

            // Clears IsBusy on every path that reaches the end, including the error branches.
            IsBusy = false;
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async (e) =>
                {
                    await GetPickingSlipItems(PickingSlip.Id);
                });
            }
        }

        /// <summary>
        /// Finishes picking for the slip after checking the picks and getting the user's
        /// confirmation.
        /// </summary>
        public ICommand ProcessCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Every item with a positive pick must have a tote before the slip can be
                    // processed.
                    if (PickingSlipItems.Any(i => i.QuantityPicked > 0 && string.IsNullOrWhiteSpace(i.Tote)))
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Please allocate Tote(s) / Pallette(s) to picked item(s) before continuing...", "Picking Error");

                        return;
                    }

                    // A processed find-stock or buyout line that still has stock outstanding lets
                    // the slip be processed with nothing picked.
                    bool findStockItem = PickingSlipItems.Any(i => i.IsFindStock && i.IsProcessed && i.QuantityOutstanding > 0);

                    bool isBuyout = PickingSlipItems.Any(i => i.IsBuyout && i.IsProcessed && i.QuantityOutstanding > 0);


                    // Only positive picks are counted, and the total is shown in the confirmation
                    // prompt.
                    var quantityPicked = PickingSlipItems.Where(i => i.QuantityPicked > 0).Sum(i => i.QuantityPicked);

                    if (findStockItem == false && isBuyout == false)
                    {
                        if (quantityPicked.Equals(0))
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("No items picked. Please pick item(s) before continuing...", "Picking Error");

                            return;
                        }
                    }

                    if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Please confirm that you have picked " + quantityPicked.ToString("0") + " item(s)...", "Confirm", "Yes", "No") == false)
                    {
                        return;
                    }

                    IsBusy = true;

                    await System.Threading.Tasks.Task.Delay(500);

                    try
                    {
                        // The user name sent to the endpoint comes from the local customer record
                        // keyed by the stored "CustomerCode" preference.
                        var customer = new CustomerRepository().Get(Xamarin.Essentials.Preferences.Get("CustomerCode", string.Empty));

                        var client = new HttpClientService();

                        var parameters = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            {"transactionId", PickingSlip.Id.ToString()},
                            {"user", customer.UserName},
                        };

                        var authHeaders = new System.Collections.Generic.Dictionary<string, string>()
                        {
                            {"Authorization", "Bearer " + Registration.APIToken},
                        };

                        var serviceResponse = await client.GetAsync<Result>(parameters, Registration.APIUrl, "processstockpick", authHeaders);

                        if (serviceResponse.IsSuccess)
                        {
                            // An "error" status is shown as an alert, but the dialog still closes
                            // and the page still goes back, because the request itself succeeded.
                            if (serviceResponse.Data.Status.Equals("error", StringComparison.InvariantCultureIgnoreCase))
                            {
                                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(serviceResponse.Data.Message, "Process Error");
                            }

                            await HubCloseDialog("#pickingSlipDialog");

                            await HubRefreshGrid("#picking-slips-grid");

                            await NavigationService.GoBackAsync();
                        }
                        else
                        {
                            // A failed request keeps the user on the page so they can retry.
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(serviceResponse.Message, "Process Error");
                        }

                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;

                        if (ex.InnerException != null)
                        {
                            message = ex.InnerException.Message;
                        }

                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(message, "Process Error");
                    }

                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Saves the edit panel's quantity and tote for the selected item.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The allowed range is 0 to Available - Cancelled - TotalPicked. For example,
                    // with 10, 1 and 4, values 0 to 5 are accepted and 6 is rejected with a toast.
                    if (Quantity < 0 || Quantity > SelectedPickingSlipItem.QuantityAvailable - SelectedPickingSlipItem.QuantityCancelled - SelectedPickingSlipItem.QuantityTotalPicked)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Toast("Please enter a valid quantity");

                        return;
                    }

                    SelectedPickingSlipItem.QuantityPicked = Quantity;

                    SelectedPickingSlipItem.QuantityOutstanding = SelectedPickingSlipItem.QuantityAvailable - SelectedPickingSlipItem.QuantityCancelled - SelectedPickingSlipItem.QuantityTotalPicked - SelectedPickingSlipItem.QuantityPicked;

                    // No tote chosen in the picker leaves the item's tote blank.
                    SelectedPickingSlipItem.Tote = SelectedTotePallet?.Name;

                    IsBusy = true;

                    await System.Threading.Tasks.Task.Delay(500);

                    // Quantity is saved before tote, as two separate field updates on the same
                    // item.
                    await Update(SelectedPickingSlipItem.Id.ToString(), "TransactionStockPickItem", "QuantityPicked", SelectedPickingSlipItem.QuantityPicked.ToString("0"));

                    await Update(SelectedPickingSlipItem.Id.ToString(), "TransactionStockPickItem", "Tote", SelectedPickingSlipItem.Tote);

                    await HubRefreshGrid("#stock-pick-item-grid");

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Putting the item back at its own index raises a replace notification on
                        // the collection, so the list redraws the edited row.
                        PickingSlipItems[PickingSlipItems.IndexOf(SelectedPickingSlipItem)] = SelectedPickingSlipItem;
                    });

                    // Closes the panel and clears the busy state together once the save steps have
                    // run.
                    IsPicking = IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Hides the edit panel without saving; values already changed on the item by scans are
        /// kept.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsPicking = false;
                });
            }
        }
    }
}
