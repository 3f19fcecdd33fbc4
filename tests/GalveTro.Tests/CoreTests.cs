/*
 * Tests core classes on their own, with neither pages nor server involved. A bare ViewModelBase
 * turns scanned text into OnScanComplete events, and the ScanType of each event depends on both
 * the page name and the payload. The stores are checked for keeping, replacing and removing
 * registrations, and for returning customer records by code.
 */
using System.Collections.Generic;
using GalveTro.Core.Data;
using GalveTro.Core.DataModels;
using GalveTro.Core.Models;
using GalveTro.Core.Services;
using GalveTro.Core.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace GalveTro.Tests
{
    public class CoreTests : TestData
    {
        /// <summary>
        /// Builds a view model with null as its first argument and records each ScanEventArgs it
        /// raises, so each check can count the events of one scan.
        /// </summary>
        static (ViewModelBase, List<ScanEventArgs>) ViewModel()
        {
            var viewModel = new ViewModelBase(null, new CacheService());
            var raised = new List<ScanEventArgs>();
            viewModel.OnScanComplete += (s, e) => raised.Add(e);
            return (viewModel, raised);
        }

        [Fact]
        public void ScansAreRoutedByPageAndPayload()
        {
            var (viewModel, raised) = ViewModel();
            // On HomePage, a JSON payload carrying a Token is a Token scan, and its value is kept
            // both in Preferences and on the view model.
            viewModel.AutoScanCommand("HomePage", "{\"Token\":\"web-42\"}");
            Assert.Equal(ScanType.Token, Assert.Single(raised).Type);
            Assert.Equal("web-42", Preferences.Get("SessionToken", null));
            Assert.Equal("web-42", viewModel.SessionToken);

            raised.Clear();
            // On PickPage, SP1001 is taken as a picking slip.
            viewModel.AutoScanCommand("PickPage", "{\"cde\":\"SP1001\",\"qty\":1}");
            Assert.Equal(ScanType.PickingSlip, Assert.Single(raised).Type);

            raised.Clear();
            // PO2001 raises no event at all, so raised is still empty for the next scan.
            viewModel.AutoScanCommand("PickPage", "{\"cde\":\"PO2001\",\"qty\":1}");
            Assert.Empty(raised);

            // The same tote payload is TotePick on PickItemPage and ToteReceive on
            // ReceiveItemPage, so here the page name alone decides the type.
            viewModel.AutoScanCommand("PickItemPage", "{\"tote\":\"T-01\"}");
            Assert.Equal(ScanType.TotePick, Assert.Single(raised).Type);

            raised.Clear();
            viewModel.AutoScanCommand("ReceiveItemPage", "{\"tote\":\"T-01\"}");
            Assert.Equal(ScanType.ToteReceive, Assert.Single(raised).Type);

            raised.Clear();
            // Plain text is a staff badge on FulfilmentPage and is also kept in ScanResult, but on
            // PickPage the same text is only General.
            viewModel.AutoScanCommand("FulfilmentPage", "BADGE-7");
            Assert.Equal("BADGE-7", viewModel.ScanResult);
            Assert.Equal(ScanType.StaffMember, Assert.Single(raised).Type);

            raised.Clear();
            viewModel.AutoScanCommand("PickPage", "BADGE-7");
            Assert.Equal(ScanType.General, Assert.Single(raised).Type);
        }

        [Fact]
        public async System.Threading.Tasks.Task StoresKeepRegistrationsAndCustomers()
        {
            var store = new RegistrationStore();
            Assert.Null(store.GetRegistration("ACME"));

            // Update replaces the ACME record rather than adding one: a single record remains,
            // carrying the new name and token.
            await store.Add(new Registration { CustomerCode = "ACME", Name = "Acme", APIUrl = "http://127.0.0.1/api/mobile", APIToken = "t1" });
            await store.Update(new Registration { CustomerCode = "ACME", Name = "Acme Ltd", APIUrl = "http://127.0.0.1/api/mobile", APIToken = "t2" });
            var stored = Assert.Single(store.GetRegistrations());
            Assert.Equal("Acme Ltd", stored.Name);
            Assert.Equal("t2", store.GetRegistration("ACME").APIToken);

            await store.Remove(stored);
            Assert.Empty(store.GetRegistrations());

            var customers = new CustomerRepository();
            Assert.Null(customers.Get("ACME"));
            // A customer record comes back by code with its id and logo bytes intact.
            customers.Create(new CustomerRecord { CustomerCode = "ACME", CustomerId = 3, Name = "Acme", UserName = "jo", Logo = new byte[] { 1, 2 } });
            var customer = customers.Get("ACME");
            Assert.Equal(3, customer.CustomerId);
            Assert.Equal(new byte[] { 1, 2 }, customer.Logo);
        }
    }
}
