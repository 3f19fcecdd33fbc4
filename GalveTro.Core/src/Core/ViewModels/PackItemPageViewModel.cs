/*
 * Drives a packing screen for one invoice. It loads the invoice's line items from a remote API and
 * lets the user set each line's packed quantity, either by scanning a label or by editing a
 * selected line. It then submits the whole invoice for processing. Initialize takes the invoice
 * and queues GetInvoiceItems, which replaces InvoiceItems. The scan path and ApplyCommand both
 * check the new quantity against QuantityAvailableToInvoice, recompute QuantityOutstanding, save
 * it through Update and refresh the dashboard grid through the hub. IsBusy and IsPacking are flags
 * that every one of these paths sets and clears.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using GalveTro.Core.Data;
using GalveTro.Core.DataModels;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using GalveTro.UI.Models;
using Prism.Navigation;

namespace GalveTro.Core.ViewModels
{
    public class PackItemPageViewModel : ViewModelBase, IInitialize
    {
        private string _quoteCode;
        /// <summary>
        /// Stored by the setter but only returned by CanProcess while the invoice is unprocessed.
        /// </summary>
        private bool _canProcess;
        private bool _isPacking;

        public PackItemPageViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService, cacheService) { }

        public void Initialize(INavigationParameters parameters)
        {
            // Invoice is replaced only when an "invoice" parameter is present; the as cast yields
            // null if that parameter is some other type.
            if(parameters["invoice"] != null)
            {
                Invoice = parameters["invoice"] as Invoice;
            }

            // Loading is queued on the main thread so navigation is not held up; it uses whatever
            // Invoice is set, which is the default empty invoice when no "invoice" parameter was
            // passed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetInvoiceItems(Invoice.Id);
            });
        }
        /// <summary>
        /// Acts only while the invoice is unprocessed and only on Pack scans. Any exception from
        /// parsing the label or matching it is swallowed by the empty catch, so the scan has no
        /// visible effect.
        /// </summary>
        public void ScanComplete(object s, ScanEventArgs p)
        {
            if (!Invoice.IsProcessed)
            {
                if (p.Type.Equals(ScanType.Pack))
                {
                    try
                    {
                        // The label text is JSON; its pmn, b, c, lt and qty fields are the only
                        // ones used below.
                        ItemScan item = GetObjectFromJson<ItemScan>(p.Text);

                        // A line matches only when part master number, brand, condition and lead
                        // time all equal the label's; if several lines match, the first one wins.
                        InvoiceItem scannedItem = InvoiceItems.FirstOrDefault(i => i.PartMasterNumber.Equals(item.pmn) && i.Brand.Equals(item.b) && i.Condition.Equals(item.c) && i.LeadTimeId.Equals(item.lt));

                        if (scannedItem == null)
                        {
                            Device.BeginInvokeOnMainThread(async () => await UserDialogs.Instance.AlertAsync("Invoice Item:" + Environment.NewLine + item.pmn + " " + item.b + " " + item.c + Environment.NewLine + "could not be found...", "Picking Error"));
                            return;
                        }

                        // A line with nothing outstanding is rejected before any quantity is
                        // worked out.
                        if (scannedItem.QuantityOutstanding.Equals(0))
                        {
                            Device.BeginInvokeOnMainThread(async () => await UserDialogs.Instance.AlertAsync("All Items for: " + Environment.NewLine + scannedItem.PartNumber + " " + scannedItem.Brand + " " + scannedItem.Condition + Environment.NewLine + "has been selected...", "Picking Warning"));
                            return;
                        }

                        // A "Single" label carries the line's whole packed quantity, so it
                        // replaces the count; any other label type adds its quantity to what is
                        // already packed. As on the manual path, the count may not exceed what is
                        // available to invoice.
                        var packed = scannedItem.LabelType.Equals("Single", StringComparison.InvariantCultureIgnoreCase) ? item.qty : scannedItem.QuantityThisInvoice + item.qty;
                        // Example: a non-Single label with qty 2 on a line already at 3 gives 5;
                        // with 4 available, the toast shows and the line is left unchanged.
                        if (packed > scannedItem.QuantityAvailableToInvoice)
                        {
                            Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Toast("Please enter a valid quantity"));
                            return;
                        }

                        scannedItem.QuantityThisInvoice = packed;
                        // Outstanding is sold minus delivered minus packed, e.g. sold 10,
                        // delivered 4, packed 5 gives 1.
                        scannedItem.QuantityOutstanding = (scannedItem.QuantitySold - scannedItem.QuantityDelivered) - scannedItem.QuantityThisInvoice;

                        // The remote save and the dashboard refresh run in the background; the
                        // reload below waits for them to end, so it reads the new quantity back.
                        var save = Task.Run(async () =>
                        {
                            await Update(scannedItem.Id.ToString(), "TransactionInvoiceItem", "QuantityThisInvoice", scannedItem.QuantityThisInvoice.ToString("0"));
                            await HubRefreshGrid("#invoice-item-grid");
                        });

                        // WhenAny on the single save task completes when the save ends without
                        // rethrowing its exception, so the list is reloaded even if the save
                        // failed.
                        Device.BeginInvokeOnMainThread(async () => { await Task.WhenAny(save); await GetInvoiceItems(Invoice.Id); });
                    }
                    catch
                    {
                        
                    }
                    
                    
                }
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving the page asks the hub to close the dashboard's invoice dialog.
            HubCloseDialog("#invoiceDialog");
        }

        public InvoiceItem SelectedInvoiceItem { get => _selectedInvoiceItem; set { SetProperty(ref _selectedInvoiceItem, value); } }

        public ICommand InvoiceItemCommand
        {
            get
            {
                // A new Command is built on each read. Tapping a line always selects it, but only
                // an unprocessed line opens the editor, prefilled with its current packed
                // quantity.
                return new Command((e) =>
                {
                    SelectedInvoiceItem = (InvoiceItem)e;

                    if (!SelectedInvoiceItem.IsProcessed)
                    {
                        Quantity = SelectedInvoiceItem.QuantityThisInvoice;
                        IsPacking = true;
                    }
                });
            }
        }

        public string QuoteCode { get => _quoteCode; set { SetProperty(ref _quoteCode, value); } }

        public bool CanProcess
        {
            get
            {
                // Once the invoice is processed, this reads false whatever value was last set.
                if (_invoice.IsProcessed)
                    return false;

                return _canProcess;
            }
            set { SetProperty(ref _canProcess, value); }
        }

        public bool IsPacking { get { return _isPacking; } set { SetProperty(ref _isPacking, value); } }

        /// <summary>
        /// Starts as an empty item, so ApplyCommand run before any tap checks against that
        /// placeholder.
        /// </summary>
        InvoiceItem _selectedInvoiceItem = new InvoiceItem();

        /// <summary>
        /// Clears the list and hides the editor, waits half a second, then calls getinvoiceitems
        /// with the id and the bearer token. On success without an Error text, the server's list
        /// replaces InvoiceItems. Otherwise the Error text, the response message or the exception
        /// is shown. IsBusy is cleared on every path.
        /// </summary>
        internal async Task GetInvoiceItems(int transactionId)
        {
            IsBusy = true;
            IsPacking = false;
            InvoiceItems = new ObservableCollection<InvoiceItem>();

            await Task.Delay(500);

            try
            {
                HttpClientService service = new HttpClientService();
                Dictionary<string, string> apiParams = new Dictionary<string, string>
                {
                    { "transactionId" , transactionId.ToString() }
                };
                Dictionary<string, string> headers = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + Registration.APIToken}
                };

                Response<PackItem> response = await service.GetAsync<PackItem>(apiParams, Registration.APIUrl, "getinvoiceitems", headers);
                if (response.IsSuccess)
                {
                    // A successful call can still carry an Error text, which means the server
                    // refused the request.
                    if (String.IsNullOrWhiteSpace(response.Data.Error))
                    {
                        InvoiceItems = response.Data.InvoiceItems;
                        IsBusy = false;
                        return;
                    }

                    await UserDialogs.Instance.AlertAsync(response.Data.Error, "Pack Item Error");
                    IsBusy = false;
                    return;
                }

                await UserDialogs.Instance.AlertAsync(response.Message, "Pack Item Error");
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // The inner exception's message is preferred because it usually holds the
                // underlying cause.
                if (ex.InnerException != null)
                    message = ex.InnerException.Message;

                await UserDialogs.Instance.AlertAsync(message, "Pack Item Error");
            }

            IsBusy = false;
        }

        public ICommand RefreshCommand { get { return new Command(async (e) => { await GetInvoiceItems(Invoice.Id); }); } }

        public ICommand ProcessCommand
        {

            get
            {
                return new Command(async () =>
                {
                    // Counts packed units only on lines that still have something available.
                    // Example: lines (available 0, packed 2) and (available 3, packed 0) sum to 0,
                    // so the error shows.
                    int qtyAvailable = InvoiceItems.Where(i => i.QuantityAvailableToInvoice > 0).Sum(i => i.QuantityThisInvoice);
                    if (qtyAvailable.Equals(0))
                    {
                        await UserDialogs.Instance.AlertAsync("There are no items available to invoice.", "Invoicing Error");
                        return;
                    }

                    // The confirmation count, unlike the check above, sums packed units on every
                    // line with any packed, whatever is available.
                    int qty = InvoiceItems.Where(i => i.QuantityThisInvoice > 0).Sum(i => i.QuantityThisInvoice);

                    if (!await UserDialogs.Instance.ConfirmAsync("Please confirm that you have packed " + qty.ToString("0") + " items...", "Confirm", "Yes", "No"))
                        return;

                    IsBusy = true;

                    await Task.Delay(500);

                    try
                    {
                        // The user name comes from the local customer record keyed by the stored
                        // CustomerCode preference.
                        CustomerRecord customer = new CustomerRepository().Get(Preferences.Get("CustomerCode", string.Empty));

                        HttpClientService service = new HttpClientService();
                        Dictionary<string, string> apiParams = new Dictionary<string, string>
                        {
                            { "transactionId" , Invoice.Id.ToString() },
                            { "user" , customer.UserName }
                        };
                        Dictionary<string, string> headers = new Dictionary<string, string>
                        {
                            { "Authorization", "Bearer " + Registration.APIToken}
                        };

                        Response<Result> response = await service.GetAsync<Result>(apiParams, Registration.APIUrl, "processinvoice", headers);
                        if (response.IsSuccess)
                        {
                            // A server status of "error" in any case is shown, yet the flow still
                            // closes the dialog, refreshes the sales grid and navigates back.
                            if (response.Data.Status.Equals("error", StringComparison.InvariantCultureIgnoreCase))
                                await UserDialogs.Instance.AlertAsync(response.Data.Message, "Process Error");

                            await HubCloseDialog("#invoiceDialog");
                            await HubRefreshGrid("#sales-invoices-grid");
                            await NavigationService.GoBackAsync();
                            IsBusy = false;
                            return;
                        }

                        await UserDialogs.Instance.AlertAsync(response.Message, "Process Error");
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                        if (ex.InnerException != null)
                            message = ex.InnerException.Message;

                        await UserDialogs.Instance.AlertAsync(message, "Process Error");
                    }

                    IsBusy = false;
                });
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The order matters. With 0 available and Quantity 1, the first toast shows;
                    // with 0 available and Quantity 0, the second does.
                    if(Quantity > SelectedInvoiceItem.QuantityAvailableToInvoice)
                    {
                        UserDialogs.Instance.Toast("Please enter a valid quantity");
                        return;
                    }

                    if (SelectedInvoiceItem.QuantityAvailableToInvoice.Equals(0))
                    {
                        UserDialogs.Instance.Toast("There are none availabe for this item");
                        return;
                    }

                    // The item is changed locally before the save, so it keeps the new values even
                    // if Update fails.
                    SelectedInvoiceItem.QuantityThisInvoice = Quantity;
                    SelectedInvoiceItem.QuantityOutstanding = (SelectedInvoiceItem.QuantitySold - SelectedInvoiceItem.QuantityDelivered) - SelectedInvoiceItem.QuantityThisInvoice;

                    IsBusy = true;

                    await Task.Delay(500);

                    // The quantity is sent as a whole-number string.
                    await Update(SelectedInvoiceItem.Id.ToString(), "TransactionInvoiceItem", "QuantityThisInvoice", Quantity.ToString("0"));

                    await HubRefreshGrid("#invoice-item-grid");

                    // Putting the item back at its own index raises a replace notification, so the
                    // list redraws that row. IndexOf finds it because InvoiceItemCommand took
                    // SelectedInvoiceItem from InvoiceItems.
                    Device.BeginInvokeOnMainThread(() => { InvoiceItems[InvoiceItems.IndexOf(SelectedInvoiceItem)] = SelectedInvoiceItem; });
                    IsPacking = IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Closes the editor without saving; SelectedInvoiceItem and Quantity keep their values.
        /// </summary>
        public ICommand CloseCommand { get { return new Command(() => { IsPacking = false; }); } }

        public Invoice Invoice { get => _invoice; set { SetProperty(ref _invoice, value); } }
        /// <summary>
        /// Starts as an empty Invoice, so CanProcess and Initialize can read it before a parameter
        /// sets it.
        /// </summary>
        Invoice _invoice = new Invoice(); 

        /// <summary>
        /// The setter swaps the whole collection, so bindings see a new list on each load rather
        /// than item-by-item changes.
        /// </summary>
        public ObservableCollection<InvoiceItem> InvoiceItems { get => _invoiceItems; set { SetProperty(ref _invoiceItems, value); } }
        ObservableCollection<InvoiceItem> _invoiceItems = new ObservableCollection<InvoiceItem>();
    }
}
