/*
 * Drives a goods-receiving screen. It loads the lines of one receiving transaction from a web API,
 * lets the user set quantities and totes by scanning or by editing one line, checks the header
 * invoice total against the lines, and then asks the server to process the receipt. Initialize
 * takes the transaction and staff member from navigation parameters and starts the first line
 * load, and later changes reload the list the same way to pick up server state. Two panels share
 * the page: IsReceiving shows one line's quantity and tote, saved by ApplyCommand, and IsBalancing
 * shows header figures, copied in by BalanceCommand and written back by UpdateCommand.
 * ProcessCommand runs a fixed series of checks and confirmations before the processing call, then
 * navigates back.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using GalveTro.Core.Data;
using GalveTro.Core.DataModels;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using GalveTro.UI.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GalveTro.Core.ViewModels
{
    public class ReceiveItemPageViewModel : ViewModelBase, IInitialize
    {
        /// <summary>
        /// The receiving header that scans, totals and server updates refer to. Its Id keys every
        /// line load and header update, and its IsProcessed flag blocks scans and CanProcess.
        /// </summary>
        private GoodsReceiving _goodsReceiving;
        /// <summary>
        /// These fields and the ones below are editable copies of header figures for the balancing
        /// panel. They differ from GoodsReceiving until UpdateCommand copies them back.
        /// </summary>
        private decimal _exchangeRate,_freightCost, _dutyCost;
        private string _parentCode, _waybillNumber;
        /// <summary>
        /// Totals for the balancing panel. _receivedTotal and _variance are only written by
        /// Calculate, and _amountInvoiceTotal is user input.
        /// </summary>
        private decimal _amountInvoiceTotal, _receivedTotal, _variance;
        private Staff _selectedStaffMember;
        /// <summary>
        /// Replaced as a whole on each reload rather than cleared, so bindings see a new collection
        /// through SetProperty.
        /// </summary>
        private ObservableCollection<GoodsReceivingItem> _goodsReceivingItems;
        private GoodsReceivingItem _selectedGoodsReceivingItem;
        private string _quoteCode;
        private bool _canProcess;
        /// <summary>
        /// Visibility flags for the two panels. _isReceiving also changes what a tote scan does in
        /// ScanComplete.
        /// </summary>
        private bool _isReceiving, _isBalancing;
        private Color _varianceColor;

        /// <summary>
        /// Every reference field gets a non-null default, so bindings and the first Initialize call
        /// work before any parameter is applied.
        /// </summary>
        public ReceiveItemPageViewModel(
            INavigationService navigationService, ICacheService cacheService)
            : base(navigationService, cacheService)
        {
            _goodsReceiving = new GoodsReceiving();
            _selectedStaffMember = new Staff();
            _varianceColor = Color.Black;
            _goodsReceivingItems = new ObservableCollection<GoodsReceivingItem>();
            _selectedGoodsReceivingItem = new GoodsReceivingItem();
        }

        public void Initialize(INavigationParameters parameters)
        {
            // The value is applied with an as cast, so a value of another type sets GoodsReceiving
            // to null.
            if (parameters["goodsreceiving"] != null)
            {
                GoodsReceiving = parameters["goodsreceiving"] as GoodsReceiving;
            }

            // TryGetValue with a typed out value only applies a staff entry of type Staff, and
            // SelectedStaff otherwise keeps the empty Staff from the constructor.
            if (parameters.TryGetValue("selectedStaff", out Staff staff))
            {
                SelectedStaff = staff;
            }

            // Loading is queued on the main thread and is not awaited, so Initialize returns before
            // the items arrive. This line needs GoodsReceiving to be set. Without the
            // "goodsreceiving" parameter it uses the default instance created in the constructor.
            Device.BeginInvokeOnMainThread(async () => await GetGoodsReceivingItems(GoodsReceiving.Id));
        }

        /// <summary>
        /// Handles scanner events. Both branches do nothing once the header is processed. A Receive
        /// scan carries an item payload that changes one line's quantity, and a ToteReceive scan
        /// carries a tote name. Any exception inside either branch is caught and the scan is
        /// dropped with no message.
        /// </summary>
        public void ScanComplete(object s, ScanEventArgs p)
        {
            if (!GoodsReceiving.IsProcessed)
            {
                // Single Label / Multi Label logic
                if (p.Type.Equals(ScanType.Receive))
                {
                    try
                    {
                        ItemScan item = GetObjectFromJson<ItemScan>(p.Text);

                        // A scan counts for this receipt only when its cde equals the header Code.
                        // Otherwise id becomes 0, and the search below looks for lines with
                        // TransactionId 0.
                        int id = GoodsReceiving.Code.Equals(item.cde) ? GoodsReceiving.Id : 0;

                        // A line matches only when all five keys are equal, so a scan differing in
                        // any one of them finds nothing and takes the warning path.
                        GoodsReceivingItem scannedItem = GoodsReceivingItems.FirstOrDefault(i => i.TransactionId.Equals(id) &&
                                                                                                            i.PartMasterNumber.Equals(item.pmn) &&
                                                                                                            i.Brand.Equals(item.b) &&
                                                                                                            i.Condition.Equals(item.c) &&
                                                                                                            i.LeadTimeId.Equals(item.lt));
                        if (scannedItem == null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await UserDialogs.Instance.AlertAsync("Goods Receiving Item:" + Environment.NewLine + 
                                                            item.pmn + " " + item.b + " " + item.c + Environment.NewLine +
                                                            "could not be found...", "Receiving Warning");
                            });
                            return;
                        }

                        // A line with nothing outstanding is left unchanged, so further scans of a
                        // finished line only raise the warning.
                        if (scannedItem.QuantityOutstanding.Equals(0))
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await UserDialogs.Instance.AlertAsync("All Items for: " + Environment.NewLine +
                                                            scannedItem.PartNumber + " " + scannedItem.Brand + " " + scannedItem.Condition + Environment.NewLine +
                                                            "has been received and/or cancelled...", "Picking Warning");
                            });
                            return;
                        }

                        // Single-label scans carry the whole quantity and replace the count, while
                        // other label types add to it. For example, two scans with qty 5 give 5 on
                        // a Single line and 10 otherwise.
                        if (scannedItem.LabelType.Equals("Single", StringComparison.InvariantCultureIgnoreCase))
                        {
                            scannedItem.QuantityThisReceipt = item.qty;
                        }
                        else
                        {
                            scannedItem.QuantityThisReceipt += item.qty;
                        }
                        // Outstanding is recomputed from purchased, previously received and this
                        // receipt. For example, 10 purchased, 4 received and 3 this receipt gives
                        // 3 outstanding.
                        scannedItem.QuantityOutstanding = scannedItem.QuantityPurchased - scannedItem.QuantityReceived - scannedItem.QuantityThisReceipt;

                        // invoicePrice stays 0 when ParentId is not 0, so such lines get an
                        // InvoicePrice of 0 here.
                        decimal invoicePrice = 0;
                        if (GoodsReceiving.ParentId.Equals(0))
                        {
                            invoicePrice = GoodsReceiving.TypeId.Equals(1) ? scannedItem.UnitPrice : scannedItem.UnitPrice;
                        }

                        // Rounds to cents with halves away from zero. For example, 3 × 12.345 =
                        // 37.035 becomes 37.04.
                        scannedItem.InvoicePrice = decimal.Round(scannedItem.QuantityThisReceipt * invoicePrice, 2, MidpointRounding.AwayFromZero);

                        // The server write runs on a background task; the list reload below waits
                        // for it to end, so it fetches the items with this update.
                        var save = Task.Run(async () =>
                        {
                            // The quantity is sent as a whole number with the "0" format.
                            await Update(scannedItem.Id.ToString(), "TransactionGoodsReceivingItem", "QuantityThisReceipt", scannedItem.QuantityThisReceipt.ToString("0"));
                            await HubRefreshGrid("#goods-receiving-item-grid");
                        });

                        // Set and Refresh List
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // WhenAny only waits for the save to end and does not rethrow a
                            // failure, so the reload still runs if the save throws.
                            await Task.WhenAny(save);
                            await GetGoodsReceivingItems(GoodsReceiving.Id);
                        });
                    }
                    catch { };
                }
            }

            if (!GoodsReceiving.IsProcessed)
            {
                // Receive tote
                if (p.Type.Equals(ScanType.ToteReceive))
                {
                    try
                    {
                        // A payload that deserializes to null skips the whole tote branch.
                        ToteScan toteScan = GetObjectFromJson<ToteScan>(p.Text);

                        if (toteScan != null)
                        {
                            if(_isReceiving)
                            {
                                // While the receiving panel is open, a tote scan only picks the
                                // matching entry in the tote picker, ignoring case. First throws
                                // when no name matches, and the catch below ends that scan.
                                SelectedTotePallet = TotePallets.First(t => t.Name.Equals(toteScan.tote, StringComparison.InvariantCultureIgnoreCase));
                            }
                            else
                            {
                                // With no panel open, the scan instead offers to put the tote on
                                // every line of the receipt. The prompt waits one second before it
                                // is shown.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Task.Delay(1000);
                                    if (await UserDialogs.Instance.ConfirmAsync("Do you wish to assign " + toteScan.tote + " to all items on Goods Receiving " + GoodsReceiving.Code + " # " + GoodsReceiving.Revision.ToString("0") + "?", "Confirm", "Yes", "No"))
                                    {
                                        // The bulk assignment is keyed by the header Id, not a
                                        // line Id, and passes the selected staff member's email.
                                        await Update(GoodsReceiving.Id.ToString(), "TransactionGoodsReceivingItem", "ToteAll", toteScan.tote, SelectedStaff.Email);
                                        await HubRefreshGrid("#goods-receiving-item-grid");
                                        // The reload brings the new tote values into the list,
                                        // because the bulk update changes lines on the server
                                        // only.
                                        await GetGoodsReceivingItems(GoodsReceiving.Id);
                                    }
                                });
                            }
                        }

                    }
                    catch { };
                }
            }
        }

        /// <summary>
        /// Closes the dialog on leaving the page. The call is started and not awaited, so
        /// navigation goes on while it runs.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.HubCloseDialog("#goodsReceivingDialog");
        }

        #region Properties

        public GoodsReceiving GoodsReceiving
        {
            get { return _goodsReceiving; }
            set { SetProperty(ref _goodsReceiving, value); }
        }

        public decimal ExchangeRate
        {
            get { return _exchangeRate; }
            set { SetProperty(ref _exchangeRate, value); }
        }

        public decimal FreightCost
        {
            get { return _freightCost; }
            set { SetProperty(ref _freightCost, value); }
        }

        public decimal DutyCost
        {
            get { return _dutyCost; }
            set { SetProperty(ref _dutyCost, value); }
        }

        public string ParentCode
        {
            get { return _parentCode; }
            set { SetProperty(ref _parentCode, value); }
        }

        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set { SetProperty(ref _waybillNumber, value); }
        }

        public decimal AmountInvoiceTotal
        {
            get { return _amountInvoiceTotal; }
            set
            {
                SetProperty(ref _amountInvoiceTotal, value);
                // Runs Calculate on every assignment, including one with an unchanged value. This
                // means BalanceCommand's copy of the header total refreshes Variance and its
                // colour.
                Calculate();

            }
        }

        public decimal ReceivedTotal
        {
            get { return _receivedTotal; }
            set { SetProperty(ref _receivedTotal, value); }
        }

        public Staff SelectedStaff
        {
            get { return _selectedStaffMember; }
            set { SetProperty(ref _selectedStaffMember, value); }
        }

        public decimal Variance
        {
            get { return _variance; }
            set { SetProperty(ref _variance, value); }
        }

        public Color VarianceColor
        {
            get { return _varianceColor; }
            set { SetProperty(ref _varianceColor, value); }
        }

        public ObservableCollection<GoodsReceivingItem> GoodsReceivingItems
        {
            get { return _goodsReceivingItems; }
            set { SetProperty(ref _goodsReceivingItems, value); }
        }

        public GoodsReceivingItem SelectedGoodsReceivingItem
        {
            get { return _selectedGoodsReceivingItem; }
            set { SetProperty(ref _selectedGoodsReceivingItem, value); }
        }

        /// <summary>
        /// Selecting a line opens the receiving panel for it, unless the line is already processed,
        /// in which case the selection changes but nothing opens.
        /// </summary>
        public System.Windows.Input.ICommand GoodsReceivingItemCommand
        {
            get
            {
                return new Command((e) =>
                {
                    SelectedGoodsReceivingItem = (GoodsReceivingItem)e;
                    if (!SelectedGoodsReceivingItem.IsProcessed)
                    {
                        // Quantity starts at the line's current QuantityThisReceipt, so
                        // ApplyCommand saves the same value if the user changes nothing.
                        Quantity = SelectedGoodsReceivingItem.QuantityThisReceipt;
                        // A blank tote gives an empty TotePallet; names match ignoring case, as a
                        // tote scan does. A tote name missing from TotePallets gives none, and the
                        // panel does not open.
                        SelectedTotePallet = string.IsNullOrWhiteSpace(SelectedGoodsReceivingItem.Tote) ? new TotePallet() : TotePallets.Where(t => t.Name.Equals(SelectedGoodsReceivingItem.Tote, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                        IsReceiving = SelectedTotePallet != null;
                    }
                });
            }
        }

        public string QuoteCode
        {
            get { return _quoteCode; }
            set { SetProperty(ref _quoteCode, value); }
        }

        /// <summary>
        /// The stored flag is overridden to false once the header is processed, whatever was set.
        /// </summary>
        public bool CanProcess
        {
            get
            {
                if (_goodsReceiving.IsProcessed) { return false; }
                return _canProcess;
            }
            set { SetProperty(ref _canProcess, value); }
        }

        public bool IsReceiving
        {
            get { return _isReceiving; }
            set { SetProperty(ref _isReceiving, value); }
        }

        public bool IsBalancing
        {
            get { return _isBalancing; }
            set { SetProperty(ref _isBalancing, value); }
        }

        #endregion

        #region Process
        /// <summary>
        /// Loads the lines for one transaction. The current list is replaced with an empty one and
        /// the receiving panel is closed before the request, so after a failed load the list stays
        /// empty. IsBusy is true for the whole call and is reset at the end on every path.
        /// </summary>
        internal async Task GetGoodsReceivingItems(int transactionId)
        {
            IsBusy = true;
            IsReceiving = false;
            GoodsReceivingItems = new ObservableCollection<GoodsReceivingItem>();

            // A fixed half-second pause before the request. The same pause appears before the
            // other server calls in this class.
            await Task.Delay(500);

            try
            {
                HttpClientService httpService = new HttpClientService();
                var parameters = new Dictionary<string, string>
                {
                { "transactionId", transactionId.ToString() }
                };
                var headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + Registration.APIToken }
                };

                Response<ReceiveItem> response = await httpService.GetAsync<ReceiveItem>(parameters, Registration.APIUrl, "getgoodsreceivingitems", headers);

                if (response.IsSuccess)
                {
                    // The call can succeed at HTTP level and still carry an Error text. Only an
                    // empty or blank Error replaces the list.
                    if (string.IsNullOrWhiteSpace(response.Data.Error))
                    {
                        //from the json turn into something we can use in our viewmodel
                        GoodsReceivingItems = response.Data.GoodsReceivingItems;
                        IsBusy = false;
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(response.Data.Error, "Receive Item Error");
                    }
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(response.Message, "Receive Item Error");
                }
            }
            catch (Exception ex)
            {
                // Only one level of InnerException is used, so the innermost message of a deeper
                // chain is not shown.
                string message = ex.Message;
                if (ex.InnerException != null)
                {
                    message = ex.InnerException.Message;
                }
                await UserDialogs.Instance.AlertAsync(message, "Receive Item Error");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Recomputes every line's InvoicePrice as QuantityThisReceipt × UnitPrice, with no
        /// rounding and no ParentId check, replacing the values ScanComplete set. ReceivedTotal
        /// sums only lines with a positive quantity and is rounded to cents. Variance is the
        /// absolute difference from AmountInvoiceTotal.
        /// </summary>
        public void Calculate()
        {
            for (int i = 0; i < GoodsReceivingItems.Count; i++)
            {
                GoodsReceivingItems[i].InvoicePrice = GoodsReceivingItems[i].QuantityThisReceipt * GoodsReceivingItems[i].UnitPrice;
            }

            ReceivedTotal = Math.Round(GoodsReceivingItems.Where(i => i.QuantityThisReceipt > 0).Sum(i => i.InvoicePrice), 2, MidpointRounding.AwayFromZero);
            decimal diff = AmountInvoiceTotal - ReceivedTotal;

            Variance = Math.Abs(diff);
            VarianceColor = Color.Black;

            // Colour rules: a zero invoice total is always red. Otherwise the colour is green when
            // received exceeds the invoice, red when received is short, and black when they are
            // equal. For example, 100 invoiced against 95.50 received gives Variance 4.50 in red,
            // and against 110 gives 10 in green.
            if (AmountInvoiceTotal.Equals(0)) { VarianceColor = Color.Red; }
            if (!AmountInvoiceTotal.Equals(0) && diff < 0) { VarianceColor = Color.Green; }
            if (!AmountInvoiceTotal.Equals(0) && diff > 0) { VarianceColor = Color.Red; }
        }

        public System.Windows.Input.ICommand CalculateCommand
        {
            get
            {
                return new Command(() =>
                {
                    Calculate();
                });
            }
        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                return new Command(async (e) =>
                {
                    await GetGoodsReceivingItems(GoodsReceiving.Id);
                });
            }
        }

        /// <summary>
        /// Processing checks run in order, and each failure stops the command: header ParentCode
        /// present and at least three characters, every received line has a tote, something
        /// received while items are outstanding, a zero invoice total accepted, and the received
        /// count confirmed.
        /// </summary>
        public System.Windows.Input.ICommand ProcessCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Uses the header's own ParentCode, not the panel copy. A code like "AB"
                    // fails, and the balancing panel is opened so it can be entered.
                    if (string.IsNullOrWhiteSpace(GoodsReceiving.ParentCode) || GoodsReceiving.ParentCode.Length < 3)
                    {
                        await UserDialogs.Instance.AlertAsync("Please enter a valid Delivery Note or Invoice Number.", "Receiving Warning");
                        BalanceCommand.Execute(null);
                        return;
                    }

                    // quantityReceived counts only positive quantities. quantityOutstanding sums
                    // all lines, so a receipt with nothing left outstanding can be processed with
                    // nothing received.
                    int quantityReceived = GoodsReceivingItems.Where(i => i.QuantityThisReceipt > 0).Sum(i => i.QuantityThisReceipt);
                    int quantityOutstanding = GoodsReceivingItems.Sum(i => i.QuantityOutstanding);

                    if (GoodsReceivingItems.Any(i => i.QuantityThisReceipt > 0 && string.IsNullOrWhiteSpace(i.Tote)))
                    {
                        await UserDialogs.Instance.AlertAsync("Please allocate Tote / Pallette to selected item before continuing...", "Receiving Warning");
                        return;
                    }

                    if ((quantityOutstanding) > 0 && quantityReceived.Equals(0))
                    {
                        await UserDialogs.Instance.AlertAsync("No items received. Please receive item(s) before continuing...", "Receiving Warning");
                        return;
                    }

                    if (GoodsReceiving.AmountInvoiceTotal.Equals(0))
                    {
                        if (!await UserDialogs.Instance.ConfirmAsync("Are you sure you wish to continue without entering an Invoice Total?" + Environment.NewLine + Environment.NewLine +
                                                                "If receiving on a delivery note then remember to return to capture the details when Invoice received.", "Confirm", "Yes", "No"))
                        {
                            // Declining the zero-total prompt opens the balancing panel instead of
                            // processing.
                            BalanceCommand.Execute(null);
                            return;
                        }
                    }

                    //Confirm action to Receive items
                    if (!await UserDialogs.Instance.ConfirmAsync("Please confirm that you have received " + quantityReceived.ToString("0") + " items...", "Confirm", "Yes", "No")) { return; }

                    IsBusy = true;
                    await Task.Delay(500);

                    try
                    {
                        // The user name sent to the server comes from a local customer record,
                        // found by the CustomerCode preference, with an empty default.
                        CustomerRecord customer = new CustomerRepository().Get(Preferences.Get("CustomerCode", string.Empty));

                        HttpClientService httpService = new HttpClientService();
                        var parameters = new Dictionary<string, string>
                            {
                                { "transactionId", GoodsReceiving.Id.ToString() },
                                { "user", customer.UserName }
                            };
                        var headers = new Dictionary<string, string>
                        {
                        { "Authorization", "Bearer " + Registration.APIToken }
                        };

                        Response<Result> response = await httpService.GetAsync<Result>(parameters, Registration.APIUrl, "processgoodsreceiving", headers);

                        if (response.IsSuccess)
                        {
                            // An "error" status from the server is shown. The dialog is still
                            // closed, the header grid refreshed and the page left, just as on
                            // success.
                            if (response.Data.Status.Equals("error", StringComparison.InvariantCultureIgnoreCase))
                            {
                                await UserDialogs.Instance.AlertAsync(response.Data.Message, "Process Error");
                            }
                            await HubCloseDialog("#goodsReceivingDialog");
                            await HubRefreshGrid("#goods-receiving-grid");
                            await NavigationService.GoBackAsync();
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync(response.Message, "Process Error");
                        }

                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                        if (ex.InnerException != null)
                        {
                            message = ex.InnerException.Message;
                        }
                        await UserDialogs.Instance.AlertAsync(message, "Process Error");
                    }

                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Saves the open line's quantity and tote. The quantity must lie between 0 and purchased
        /// minus previously received. For example, 10 purchased with 4 received allows 0 to 6, and
        /// 7 is rejected with a toast.
        /// </summary>
        public System.Windows.Input.ICommand ApplyCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (Quantity < 0 || Quantity > SelectedGoodsReceivingItem.QuantityPurchased - SelectedGoodsReceivingItem.QuantityReceived)
                    {
                        UserDialogs.Instance.Toast("Please enter a valid quantity");
                        return;
                    }

                    SelectedGoodsReceivingItem.QuantityThisReceipt = Quantity;
                    SelectedGoodsReceivingItem.QuantityOutstanding = SelectedGoodsReceivingItem.QuantityPurchased - SelectedGoodsReceivingItem.QuantityReceived - SelectedGoodsReceivingItem.QuantityThisReceipt;
                    // The tote is taken from the picker as it is. An empty TotePallet sets
                    // whatever Name it holds, and no tote chosen leaves it blank.
                    SelectedGoodsReceivingItem.Tote = SelectedTotePallet?.Name;

                    IsBusy = true;
                    await Task.Delay(500);

                    // The quantity is written before the tote, and only then is the grid refresh
                    // requested.
                    await Update(SelectedGoodsReceivingItem.Id.ToString(), "TransactionGoodsReceivingItem", "QuantityThisReceipt", SelectedGoodsReceivingItem.QuantityThisReceipt.ToString("0"));
                    await Update(SelectedGoodsReceivingItem.Id.ToString(), "TransactionGoodsReceivingItem", "Tote", SelectedGoodsReceivingItem.Tote);
                    await HubRefreshGrid("#goods-receiving-item-grid");

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Assigning the item back to its own index raises a replace notification
                        // for that one entry, so the list redraws the line without a reload.
                        GoodsReceivingItems[GoodsReceivingItems.IndexOf(SelectedGoodsReceivingItem)] = SelectedGoodsReceivingItem;
                    });

                    // Closes the receiving panel after both updates have been awaited.
                    IsReceiving = IsBusy = false;

                });
            }
        }

        /// <summary>
        /// Opens the balancing panel with the header figures copied in. Setting AmountInvoiceTotal
        /// last also runs Calculate, so Variance reflects the current lines.
        /// </summary>
        public System.Windows.Input.ICommand BalanceCommand
        {
            get
            {
                return new Command(() =>
                {
                    ExchangeRate = GoodsReceiving.ExchangeRate;
                    FreightCost = GoodsReceiving.FreightCost;
                    DutyCost = GoodsReceiving.DutyCost;
                    ParentCode = GoodsReceiving.ParentCode;
                    WaybillNumber = GoodsReceiving.WaybillNumber;
                    AmountInvoiceTotal = GoodsReceiving.AmountInvoiceTotal;

                    IsBalancing = true;
                });
            }
        }
        /// <summary>
        /// Writes the panel figures back to the header and then to the server. The panel's
        /// ParentCode needs at least three non-blank characters. Until this succeeds, panel edits
        /// exist only in the view model properties.
        /// </summary>
        public System.Windows.Input.ICommand UpdateCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (string.IsNullOrWhiteSpace(ParentCode) || ParentCode.Length < 3)
                        {
                        UserDialogs.Instance.Toast("Please enter a valid Delivery Note or Invoice Number.");
                        return;
                    }

                    IsBusy = true;
                    await Task.Delay(500);

                    GoodsReceiving.ExchangeRate = ExchangeRate;
                    GoodsReceiving.FreightCost = FreightCost;
                    GoodsReceiving.DutyCost = DutyCost;
                    GoodsReceiving.ParentCode = ParentCode;
                    GoodsReceiving.WaybillNumber = WaybillNumber;
                    GoodsReceiving.AmountInvoiceTotal = AmountInvoiceTotal;

                    // Six separate field updates run one after another. Decimals are sent through
                    // ToString(), so their format follows the device's current culture.
                    await Update(GoodsReceiving.Id.ToString(), "Transaction", "ExchangeRate", GoodsReceiving.ExchangeRate.ToString());
                    await Update(GoodsReceiving.Id.ToString(), "Transaction", "FreightCost", GoodsReceiving.FreightCost.ToString());
                    await Update(GoodsReceiving.Id.ToString(), "Transaction", "DutyCost", GoodsReceiving.DutyCost.ToString());
                    await Update(GoodsReceiving.Id.ToString(), "Transaction", "ParentCode", GoodsReceiving.ParentCode);
                    await Update(GoodsReceiving.Id.ToString(), "Transaction", "WaybillNumber", GoodsReceiving.WaybillNumber);
                    await Update(GoodsReceiving.Id.ToString(), "Transaction", "AmountInvoiceTotal", GoodsReceiving.AmountInvoiceTotal.ToString());

                    // The panel closes only after all six updates have been awaited.
                    IsBalancing = IsBusy = false;
                });
            }
        }
        /// <summary>
        /// Hides both panels without saving. Unsaved balancing edits stay in the properties until
        /// the next BalanceCommand overwrites them from the header.
        /// </summary>
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsReceiving = IsBalancing = false;
                });
            }
        }
        #endregion
    }
}
