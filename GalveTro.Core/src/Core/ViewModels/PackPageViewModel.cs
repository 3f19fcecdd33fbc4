/*
 * Backs the packing screen for one fulfilment. Initialize takes the fulfilment and staff member
 * from the navigation parameters and queues a load of that quote's invoices from the "getinvoices"
 * endpoint into Invoices. The same load runs again on refresh and on returning from the item page.
 * An invoice is opened either by a tap through InvoiceCommand or by an invoice scan through
 * ScanComplete. Opening one records who actioned it, locks it, highlights its row in the hub grid
 * and navigates to PackItemPage with the invoice.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Navigation;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using GalveTro.UI.Models;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace GalveTro.Core.ViewModels
{
    public class PackPageViewModel : ViewModelBase, IInitialize
    {
        public PackPageViewModel(INavigationService navigationService, ICacheService cacheService)
            : base(navigationService, cacheService)
        {

        }

        /// <summary>
        /// Each parameter is applied only when present, so a missing one keeps the empty default
        /// object created with the field.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {

            if (parameters["fulfilment"] != null)
            {
                Fulfilment = parameters["fulfilment"] as Fulfilment;
            }

            if (parameters.TryGetValue("selectedStaff", out Staff staff))
            {
                SelectedStaff = staff;
            }

            // The load is queued on the main thread, so Initialize returns before the invoices
            // arrive. It reads Fulfilment.QuoteId, which is why Fulfilment must be set above
            // first.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetInvoices(Fulfilment.QuoteId);
            });

        }

        /// <summary>
        /// Handles a scan event, but only for invoice scans; other scan types fall through and do
        /// nothing.
        /// </summary>
        public void ScanComplete(object s, ScanEventArgs p)
        {
            if (p.Type.Equals(ScanType.Invoice))
            {
                try
                {

                    // The scanned text is JSON that becomes an ItemScan; its cde value appears
                    // only in the not-found alert.
                    var item = GetObjectFromJson<ItemScan>(p.Text);

                    // Picks the unprocessed invoice with the highest Revision; for example, with
                    // revisions 1 and 2 unprocessed and 3 processed, it opens revision 2.
                    var invoice = (from i in Invoices orderby i.Revision descending where i.IsProcessed == false select i).FirstOrDefault();

                    // No unprocessed invoice remains, so the user is told and nothing is opened.
                    if (invoice == null)
                    {
                        invoice = (from i in Invoices orderby i.Revision descending select i).FirstOrDefault();

                        // The dialog is marshalled onto the main thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Invoice " + item.cde + " could not be found", "Invoicing Error");
                        });

                        return;
                    }

                    // Opens the invoice through the same command a tap uses, so scans and taps
                    // share the assignment, lock and navigation steps.
                    InvoiceCommand.Execute(invoice);

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Coming back from PackItemPage reselects hub tab "4" and reloads, so status changes made
        /// there show in the list.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var navigationMode = parameters.GetNavigationMode();

            if (navigationMode == NavigationMode.Back)
            {
                HubSelectTab(".tabstrip", "4");
                await GetInvoices(Fulfilment.QuoteId);
            }
        }

        /// <summary>
        /// The backing fields start as new objects, so bindings and the queued load have an
        /// instance to read before Initialize assigns real values.
        /// </summary>
        Fulfilment _fulfilment = new Fulfilment();
        public Fulfilment Fulfilment
        {
            get => _fulfilment;
            set => SetProperty(ref _fulfilment, value);
        }

        ObservableCollection<Invoice> _invoices = new ObservableCollection<Invoice>();
        public ObservableCollection<Invoice> Invoices
        {
            get => _invoices;
            set => SetProperty(ref _invoices, value);
        }

        Staff _selectedStaffMember = new Staff();
        public Staff SelectedStaff
        {
            get => _selectedStaffMember;
            set => SetProperty(ref _selectedStaffMember, value);
        }

        Invoice _selectedInvoice = new Invoice();
        public Invoice SelectedInvoice
        {
            get => _selectedInvoice;
            set => SetProperty(ref _selectedInvoice, value);
        }

        /// <summary>
        /// Loads the invoices for one quote. Any failure, whether a failed response, an Error text
        /// in the payload or an exception, is shown as a "Pack Error" alert, and the list is left
        /// empty.
        /// </summary>
        internal async System.Threading.Tasks.Task GetInvoices(int quoteId)
        {
            IsBusy = true;

            // Clears the list before the wait, so old invoices are gone while the request is in
            // flight.
            Invoices = new ObservableCollection<Invoice>();

            await System.Threading.Tasks.Task.Delay(500);

            try
            {

                var client = new HttpClientService();

                var parameters = new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"quoteid", quoteId.ToString()},
                };

                var authHeaders = new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"Authorization", "Bearer " + Registration.APIToken},
                };

                var serviceResponse = await client.GetAsync<Pack>(parameters, Registration.APIUrl, "getinvoices", authHeaders);

                if (serviceResponse.IsSuccess)
                {
                    if (string.IsNullOrWhiteSpace(serviceResponse.Data.Error))
                    {
                        Invoices = serviceResponse.Data.Invoices;
                        IsBusy = false;
                    }
                    else
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(serviceResponse.Data.Error, "Pack Error");
                }
                else
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(serviceResponse.Message, "Pack Error");
                }
            }
            catch (System.Exception ex)
            {
                // The inner exception's message is preferred when there is one, since it usually
                // names the underlying cause.
                string message = ex.Message;

                if (ex.InnerException != null)
                {
                    message = ex.InnerException.Message;
                }

                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(message, "Pack Error");
            }

            // Clears IsBusy on every path that reaches the end, including the error branches that
            // skip the earlier reset.
            IsBusy = false;
        }

        /// <summary>
        /// The getter builds a new Command on each read; the command reloads for the current
        /// fulfilment's quote.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async (e) =>
                {
                    await GetInvoices(Fulfilment.QuoteId);
                });
            }
        }

        /// <summary>
        /// Takes the tapped or scanned Invoice as its parameter. The steps must run in this order:
        /// assign, lock, highlight the grid row, then navigate.
        /// </summary>
        public ICommand InvoiceCommand
        {
            get
            {
                return new Command(async (e) =>
                {
                    SelectedInvoice = (Invoice)e;

                    var staff = SelectedStaff;

                    // A dispatched, delivered or cancelled invoice is final and skips the
                    // assignment.
                    if (new[] { "Goods Dispatched", "Goods Delivered", "Cancelled" }.Contains(SelectedInvoice.Status) == false)
                    {
                        // An invoice with no ActionedBy takes the current staff name, even if that
                        // name is blank.
                        if (string.IsNullOrWhiteSpace(SelectedInvoice.ActionedBy))
                        {
                            await Update(SelectedInvoice.Id.ToString(), "Transaction", "ActionedBy", staff.Name);

                            await HubRefreshGrid("#sales-invoices-grid");

                            // The short pause gives the hub grid refresh time before the next
                            // update.
                            await System.Threading.Tasks.Task.Delay(500);
                        }
                        else
                        {
                            // An already actioned invoice is reassigned only when the current
                            // staff has a name that differs from the stored one.
                            if (string.IsNullOrWhiteSpace(staff.Name) == false && (SelectedInvoice.ActionedBy.Equals(staff.Name) == false))
                            {
                                await Update(SelectedInvoice.Id.ToString(), "Transaction", "ActionedBy", staff.Name);

                                await HubRefreshGrid("#sales-invoices-grid");

                                await System.Threading.Tasks.Task.Delay(500);
                            }
                        }
                    }

                    // The lock is set every time, including for final invoices.
                    await Update(SelectedInvoice.Id.ToString(), "Transaction", "LockedBy", "Device User");

                    // IndexOf is zero-based and the grid row is one-based, so the third invoice,
                    // index 2, edits row "3"; an invoice not in the list gives -1, which becomes
                    // "0".
                    var currentRow = Invoices.IndexOf(SelectedInvoice);

                    currentRow++;

                    await HubEditGridItem("#sales-invoices-grid", currentRow.ToString("0"));

                    NavigationParameters navigationParams = new NavigationParameters();
                    navigationParams.Add("invoice", SelectedInvoice);

                    await NavigationService.NavigateAsync("PackItemPage", navigationParams);
                });
            }
        }
    }
}
