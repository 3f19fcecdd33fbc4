/*
 * Shows the picking slips of one fulfilment and hands a chosen slip on to item picking. Initialize
 * takes the fulfilment and staff member from the navigation parameters and queues the first load.
 * GetPickingSlips fetches the slips for the fulfilment's QuoteId over HTTP, and a refresh or a
 * return from another page runs it again. A tap or a scan reaches PickingSlipCommand, which sets
 * who actioned and locked the slip, opens its grid row and navigates to PickItemPage with the slip
 * and staff member.
 */
using Acr.UserDialogs;
using GalveTro.Core.Models;
using GalveTro.Core.Services.Contracts;
using GalveTro.UI.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using GalveTro.Core.Services;

namespace GalveTro.Core.ViewModels
{
    public class PickPageViewModel : ViewModelBase, IInitialize
    {

        public PickPageViewModel(INavigationService navigationService, ICacheService cacheService)
            : base(navigationService, cacheService)
        {


        }

        /// <summary>
        /// Starts as an empty instance, so Fulfilment.QuoteId can be read even when no "fulfilment"
        /// parameter is passed.
        /// </summary>
        private Fulfilment _fulfilment = new Fulfilment();
        public Fulfilment Fulfilment
        {
            get { return _fulfilment; }
            set { SetProperty(ref _fulfilment, value); }
        }


        private ObservableCollection<PickingSlip> _pickingSlips = new ObservableCollection<PickingSlip>();
        public ObservableCollection<PickingSlip> PickingSlips
        {
            get { return _pickingSlips; }
            set { SetProperty(ref _pickingSlips, value); }
        }


        private PickingSlip _selectedPickingSlip = new PickingSlip();
        public PickingSlip SelectedPickingSlip
        {
            get { return _selectedPickingSlip; }
            set { SetProperty(ref _selectedPickingSlip, value); }
        }


        public void Initialize(INavigationParameters parameters)
        {
            if (parameters["fulfilment"] != null)
            {
                Fulfilment = parameters["fulfilment"] as Fulfilment;
            }

            // SelectedStaff is only replaced when the key is present and holds a Staff; otherwise
            // the empty default stays.
            if (parameters.TryGetValue<Staff>("selectedStaff", out var staff))
            {
                SelectedStaff = staff;
            }

            

            // The first load is queued on the main thread and is not awaited, so Initialize
            // returns before the slips arrive.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetPickingSlips(Fulfilment.QuoteId);
            });
        }

        internal async Task GetPickingSlips(int quoteId)
        {

            IsBusy = true;
            // The list is emptied before the request, so on any error the page shows no slips
            // rather than stale ones.
            PickingSlips = new ObservableCollection<PickingSlip>();
            await Task.Delay(500);

            try
            {
                HttpClientService httpClientService = new HttpClientService();

                var param = new Dictionary<string, string> { { "quoteid", quoteId.ToString() } };

                
                var headers = new Dictionary<string, string> { { "Authorization", "Bearer " + Registration.APIToken } };
                var response = await httpClientService.GetAsync<Pick>(param, Registration.APIUrl, "getpickingslips", headers);

                if (response.IsSuccess)
                {
                    // A successful response can still carry an Error text; slips are taken only
                    // when it is blank.
                    if (string.IsNullOrWhiteSpace(response.Data.Error))
                    {
                        
                        PickingSlips = response.Data.PickingSlips;
                        IsBusy = false;
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync(response.Data.Error, "Pick Error");
                    }
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync(response.Message, "Pick Error");
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;

                // When there is an inner exception, its message is shown in place of the outer
                // one.
                if (ex.InnerException != null)
                {
                    message = ex.InnerException.Message;
                }

                await UserDialogs.Instance.AlertAsync(message, "Pick Error");
            }

            // Clears the busy flag after every handled outcome, including the alert paths that
            // skip the assignment above.
            IsBusy = false;
        }


        /// <summary>
        /// Each read of the property builds a new Command, and every refresh reloads using the
        /// current fulfilment's QuoteId.
        /// </summary>
        public ICommand RefreshCommand => new Command(async p =>
        {
            await GetPickingSlips(Fulfilment.QuoteId);
        });


        /// <summary>
        /// Defaults to an empty Staff, so Name may be blank until a staff member is passed in.
        /// </summary>
        private Staff _selectedStaffMember = new Staff();
        public Staff SelectedStaff
        {
            get { return _selectedStaffMember; }
            set { SetProperty(ref _selectedStaffMember, value); }
        }


        public ICommand PickingSlipCommand => new Command(async p =>
        {
            SelectedPickingSlip = (PickingSlip)p;
            var staff = SelectedStaff;


            // "Fully Picked" and "Cancelled" slips keep their ActionedBy unchanged, while any other
            // status may be reassigned.
            if (!new[] { "Fully Picked", "Cancelled" }.Contains(SelectedPickingSlip.Status))
            {
                // An unassigned slip is given the current staff name, then the grid refresh is
                // followed by a short pause.
                if (String.IsNullOrWhiteSpace(SelectedPickingSlip.ActionedBy))
                {
                    await Update(SelectedPickingSlip.Id.ToString(), "Transaction", "ActionedBy", staff.Name, null);
                    await HubRefreshGrid("#picking-slips-grid");
                    await Task.Delay(500);
                }
                else
                {
                    // An assigned slip is reassigned only when the staff name is not blank and
                    // differs by a case-sensitive comparison.
                    if (!string.IsNullOrWhiteSpace(staff.Name) && !SelectedPickingSlip.ActionedBy.Equals(staff.Name))
                    {
                        await Update(SelectedPickingSlip.Id.ToString(), "Transaction", "ActionedBy", staff.Name, null);
                        await HubRefreshGrid("#picking-slips-grid");
                        await Task.Delay(500);
                    }
                }
            }


            // Runs for every slip whatever its status, including fully picked and cancelled ones.
            await Update(SelectedPickingSlip.Id.ToString(), "Transaction", "LockedBy", "Device User", null);

            
            // IndexOf is zero-based and the grid row is one-based: the third slip, index 2,
            // becomes row "3", and a slip not found in the list gives -1 and row "0".
            var currentRow = PickingSlips.IndexOf(SelectedPickingSlip);
            currentRow++;

            await HubEditGridItem("#picking-slips-grid", currentRow.ToString("0"));


            var navigationParams = new NavigationParameters
            {
                { "pickingslip", SelectedPickingSlip },
                { "selectedStaff", SelectedStaff}
            };


            await NavigationService.NavigateAsync("PickItemPage", navigationParams);

        });


        

        /// <summary>
        /// Only back navigation is handled: it selects tab "1" and reloads, so changes made on the
        /// item page show up in the slip list.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            var mode = parameters.GetNavigationMode();

            switch (mode)
            {
                case NavigationMode.Back:
                    {

                        HubSelectTab(".tabstrip", "1");
                        await GetPickingSlips(Fulfilment.QuoteId);

                        break;
                    }
            }
        }


        public void ScanComplete(object s, ScanEventArgs p)
        {
            // Scans of any other type are ignored.
            if (p.Type.Equals(ScanType.PickingSlip))
            {
                try
                {
                    var item = GetObjectFromJson<ItemScan>(p.Text);

                    // Prefers a slip with the scanned code that is not yet processed.
                    var pickingSlip = PickingSlips.FirstOrDefault(i => i.Code.Equals(item.cde) && !i.IsProcessed);
                    if (pickingSlip == null)
                    {
                        // Otherwise takes the highest revision with that code: for processed slips
                        // at Revision 1 and 2 with the same code, Revision 2 is chosen.
                        pickingSlip = PickingSlips.OrderByDescending(i => i.Revision).FirstOrDefault(i => i.Code.Equals(item.cde));

                        if (pickingSlip == null)
                        {
                            // The alert is marshalled to the main thread.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await UserDialogs.Instance.AlertAsync("Picking Slip " + item.cde + " could not be found", "Picking Error");
                            });

                            return;
                        }
                    }

                    // Execute starts the async command without awaiting it, so its exceptions are
                    // not caught by the empty catch below, which silently drops parse and lookup
                    // failures.
                    PickingSlipCommand.Execute(pickingSlip); 

                }
                catch
                {

                }
            }

        }

    }
}
