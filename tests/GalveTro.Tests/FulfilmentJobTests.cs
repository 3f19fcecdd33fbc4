using System.Linq;
using System.Threading.Tasks;
using GalveTro.Core.Data;
using GalveTro.Core.ViewModels;
using GalveTro.Server;
using GalveTro.UI.Views;
using Xamarin.Forms;
using Xunit;

namespace GalveTro.Tests
{
    /// <summary>
    /// Jobs 6, 10, 11 and 13: finding an order and its staff member, coming back to it from a
    /// task page, the About tab, and where the scanner's barcodes go.
    /// </summary>
    public class FulfilmentJobTests : JobTest
    {
        [Fact]
        public async Task FindAnOrderAndChooseTheStaffMember()
        {
            var tabs = await StartLoggedIn();
            var page = (FulfilmentPage)tabs.Children[1];
            var viewModel = (FulfilmentPageViewModel)page.BindingContext;
            // Selecting the tab and waiting for Loaded makes sure staff and totes are in before
            // Find is pressed.
            tabs.CurrentPage = page;
            await Loaded(page);

            // An empty order code is refused with a toast before any request is made.
            Press(Named<Button>(page, "FindButton"));
            Assert.Contains("Toast: Please enter an Order Number", Output);

            Named<Entry>(page, "FulfilmentCodeEntry").Text = "FF9999";
            Press(Named<Button>(page, "FindButton"));
            await Until(() => Output.Contains("Fulfilment Error: Order FF9999 could not be found"), "the unknown order's alert");

            // The found order is also saved to FulfilmentRepository with QuoteId 500. The tote
            // list starts with an empty entry ahead of T-01 and T-02.
            Named<Entry>(page, "FulfilmentCodeEntry").Text = "FF1001";
            Press(Named<Button>(page, "FindButton"));
            await Until(() => Named<Label>(page, "OrderCode").Text == "FF1001" && !viewModel.IsBusy, "the typed order");
            Assert.Equal("Northwind Traders", Named<Label>(page, "CustomerName").Text);
            Assert.Equal(500, new FulfilmentRepository().Get("FF1001").QuoteId);
            Assert.Equal(new[] { "", "T-01", "T-02" }, viewModel.TotePallets.Select(t => t.Name));

            // Pick with no staff member chosen is refused with a toast.
            Press(Named<Button>(page, "PickButton"));
            Assert.Contains("Toast: Please select / scan badge of Staff Member", Output);

            // A scanned JSON order loads FF1002 just as typing would and stores it locally; the
            // view model then reports a vertical CustomerOrientation.
            Scan("{\"FulfilmentId\":101,\"Code\":\"FF1002\"}");
            await Until(() => Named<Label>(page, "OrderStatus").Text == "New" && !viewModel.IsBusy, "the scanned order");
            Assert.Equal(StackOrientation.Vertical, viewModel.CustomerOrientation);
            Assert.NotNull(new FulfilmentRepository().Get("FF1002"));

            // The lowercase badge text selects Alex Packer, and this is checked right after the
            // scan, with no wait.
            Scan("badge-2");
            Assert.Equal("Alex Packer", ((Core.Models.Staff)Named<Picker>(page, "StaffPicker").SelectedItem).Name);

            // A staff member added to the seed only appears after the refresh button, which proves
            // the list is fetched again.
            Server.Seed.Customers[0].Staff.Add(new StaffData { Id = 3, Code = "BADGE-3", Name = "Robin New" });
            Press(Named<ImageButton>(page, "RefreshStaffButton"));
            await Until(() => viewModel.Staff?.Any(s => s.Name == "Robin New") == true, "the refreshed staff");

            // Close empties the order labels and puts the staff picker back at index 0.
            Press(Named<Button>(page, "CloseButton"));
            await WaitIdle(page);
            Assert.Null(Named<Label>(page, "OrderCode").Text);
            Assert.Equal(0, viewModel.SelectedStaffMemberIndex);
        }

        [Fact]
        public async Task BackToFulfilmentReloadsTheOrder()
        {
            // The test relies on the seed's first fulfilment being FF1001, the order shown. Its
            // status is changed only after the pick page is open, so the new status can only come
            // from a fetch made on the way back.
            var page = await OrderWithStaff();
            Press(Named<Button>(page, "PickButton"));
            var pick = await OnTop<PickPage>();
            Server.Seed.Customers[0].Fulfilments[0].Status = "Picking";

            Toolbar(pick, "Fulfilment");
            var returned = await OnTop<MainPage>();
            await Until(() => Named<Label>(returned.CurrentPage, "OrderStatus").Text == "Picking", "the order to reload");
        }

        [Fact]
        public async Task AboutShowsTheDeviceAndOpensTheVendorSite()
        {
            // The About tab lists the machine name and app version among its formatted spans, and
            // Learn more writes its launch request to Output.
            var tabs = await StartLoggedIn();
            var about = (AboutPage)tabs.Children[2];
            tabs.CurrentPage = about;
            var spans = Descendants(about).OfType<Label>().Where(l => l.FormattedText != null).SelectMany(l => l.FormattedText.Spans).Select(s => s.Text).ToList();
            Assert.Contains(System.Environment.MachineName, spans);
            Assert.Contains(Xamarin.Essentials.AppInfo.VersionString, spans);

            Press(Descendants(about).OfType<Button>().Single(b => b.Text == "Learn more"));
            Assert.Contains("Launcher: https://www.vendor.example/", Output);
        }

        [Fact]
        public async Task ScannerBarcodesReachTheSelectedTabOrThePageOnTop()
        {
            var page = await OrderWithStaff();
            // OrderWithStaff scanned BADGE-1, which selected Sam Picker.
            Assert.Equal("Sam Picker", ((FulfilmentPageViewModel)page.BindingContext).SelectedStaffMember.Name);

            Press(Named<Button>(page, "PickButton"));
            var pick = await OnTop<PickPage>();
            // Once both slips are listed, a slip barcode opens PickItemPage, so scans reach the
            // page on top rather than the tab.
            await Until(() => Rows(pick, "pickingslips").Count == 2, "the picking slips");
            Scan("{\"cde\":\"SP1001\"}");
            await OnTop<PickItemPage>();

            Toolbar(Top, "Fulfilment");
            var tabs = await OnTop<MainPage>();
            // The final scan below has no assertion, so the test fails only if delivering it
            // throws.
            Press(Named<Button>((HomePage)tabs.Children[0], "LogoutButton"));
            await OnTop<LoginPage>();
            // The tabs left behind no longer take the scanner's barcodes.
            Scan("BADGE-1");
        }
    }
}
