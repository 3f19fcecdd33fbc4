using System.Linq;
using System.Threading.Tasks;
using GalveTro.Core.ViewModels;
using GalveTro.UI.Renderers;
using GalveTro.UI.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xunit;

namespace GalveTro.Tests
{
    /// <summary>
    /// Jobs 7, 8, 9 and 12: picking, receiving and packing an order, and the paired web page.
    /// </summary>
    public class TaskJobTests : JobTest
    {
        /// <summary>
        /// The first fulfilment of the first seeded customer, read from the server's records, so
        /// assertions on it check what the app actually sent rather than what it shows.
        /// </summary>
        Server.FulfilmentData Order => Server.Seed.Customers[0].Fulfilments[0];

        /// <summary>
        /// Shared by the picking test and the linked-page test. It presses Pick, waits for the
        /// seed's two slips, opens the first one and waits for its two items.
        /// </summary>
        async Task<PickItemPage> OpenPickingSlip(FulfilmentPage page)
        {
            Press(Named<Button>(page, "PickButton"));
            var pick = await OnTop<PickPage>();
            await Until(() => Rows(pick, "pickingslips").Count == 2, "the picking slips");
            Tap(Rows(pick, "pickingslips")[0]);
            var items = await OnTop<PickItemPage>();
            await Until(() => Rows(items, "pickingslipitems").Count == 2, "the picking slip's items");
            return items;
        }

        [Fact]
        public async Task PickAPickingSlip()
        {
            var page = await OpenPickingSlip(await OrderWithStaff());
            var viewModel = (PickItemPageViewModel)page.BindingContext;
            var slip = Order.PickingSlips[0];
            Assert.Equal("Sam Picker", slip.ActionedBy);
            Assert.Equal("Jo Smith", slip.LockedBy);
            var single = Order.PickingSlipItems[0];
            var multi = Order.PickingSlipItems[1];

            // With nothing picked yet, Process only raises an alert and leaves the slip as it is.
            Press(Named<Button>(page, "Process"));
            await Until(() => Output.Contains("Picking Error: No items picked."), "the empty pick's alert");

            // A line without a tote takes a quantity with none chosen, after another line's tote was.
            Tap(Rows(page, "pickingslipitems")[1]);
            // Index 1 is the first real tote, T-01, because TotePallets begins with an empty
            // entry; index 2 is T-02.
            Descendants(page).OfType<Picker>().Single().SelectedIndex = 1;
            Press(Named<Button>(page, "Close"));
            Tap(Rows(page, "pickingslipitems")[0]);
            Descendants(page).OfType<DecimalEntry>().Single().Text = "1";
            Press(Named<Button>(page, "Apply"));
            await Until(() => single.QuantityPicked == 1 && !viewModel.IsPicking, "the line without a tote");

            // A PM-100 scan sets the line's count to the label's qty: it goes from the 1 typed in
            // to 3, then to 4. A PM-200 scan adds its qty instead: 0 to 1, then to 2. Waiting for
            // two items and not busy makes sure the reload has finished before the next scan.
            Scan("{\"cde\":\"SP1001\",\"pmn\":\"PM-100\",\"b\":\"Bosch\",\"c\":\"New\",\"w\":\"WH1\",\"bl\":\"A-01\",\"qty\":3}");
            await Until(() => single.QuantityPicked == 3 && viewModel.PickingSlipItems.Count == 2 && !viewModel.IsBusy, "the first single-label pick");
            Scan("{\"cde\":\"SP1001\",\"pmn\":\"PM-100\",\"b\":\"Bosch\",\"c\":\"New\",\"w\":\"WH1\",\"bl\":\"A-01\",\"qty\":4}");
            await Until(() => single.QuantityPicked == 4 && viewModel.PickingSlipItems.Count == 2 && !viewModel.IsBusy, "the single label to set the count");
            Scan("{\"cde\":\"SP1001\",\"pmn\":\"PM-200\",\"b\":\"SKF\",\"c\":\"New\",\"w\":\"WH1\",\"bl\":\"B-02\",\"qty\":1}");
            await Until(() => multi.QuantityPicked == 1 && viewModel.PickingSlipItems.Count == 2 && !viewModel.IsBusy, "the first multi-label pick");
            Scan("{\"cde\":\"SP1001\",\"pmn\":\"PM-200\",\"b\":\"SKF\",\"c\":\"New\",\"w\":\"WH1\",\"bl\":\"B-02\",\"qty\":1}");
            await Until(() => multi.QuantityPicked == 2 && viewModel.PickingSlipItems.Count == 2 && !viewModel.IsBusy, "the multi label to add");

            Press(Named<Button>(page, "Process"));
            await Until(() => Output.Contains("Picking Error: Please allocate Tote(s)"), "the missing tote's alert");

            // The Yes is queued before the tote scan so the confirmation it raises is answered at
            // once; the tote is then set on both lines.
            Answer("Yes");
            Scan("{\"tote\":\"T-01\"}");
            await Until(() => single.Tote == "T-01" && multi.Tote == "T-01" && viewModel.PickingSlipItems.Count == 2 && !viewModel.IsBusy, "the tote on every line");
            // Every tote, not only the order's that the Fulfilment tab loaded.
            Assert.Equal(new[] { "", "T-01", "T-02", "T-03", "T-09" }, viewModel.TotePallets.Select(t => t.Name));

            Tap(Rows(page, "pickingslipitems")[0]);
            Assert.True(viewModel.IsPicking);
            var quantity = Descendants(page).OfType<DecimalEntry>().Single();
            // 11 is rejected by a toast before any server call, so the test asserts straight away
            // without Until.
            quantity.Text = "11";
            Press(Named<Button>(page, "Apply"));
            Assert.Contains("Toast: Please enter a valid quantity", Output);
            quantity.Text = "5";
            Descendants(page).OfType<Picker>().Single().SelectedIndex = 2;
            Press(Named<Button>(page, "Apply"));
            await Until(() => single.QuantityPicked == 5 && single.Tote == "T-02" && !viewModel.IsPicking, "the edited line");

            Answer("Yes");
            // The line keeps the tote's case as scanned ("t-01"), but opening the line selects
            // "T-01" in the picker, so the tote lookup ignores case.
            Scan("{\"tote\":\"t-01\"}");
            await Until(() => viewModel.PickingSlipItems is var items && items.Count == 2 && items[1].Tote == "t-01" && !viewModel.IsBusy, "the tote in lower case");
            Tap(Rows(page, "pickingslipitems")[1]);
            Assert.Equal("T-01", viewModel.SelectedTotePallet.Name);
            Press(Named<Button>(page, "Close"));

            Answer("Yes");
            Press(Named<Button>(page, "Process"));
            var pick = await OnTop<PickPage>();
            Assert.True(slip.IsProcessed);
            Assert.Equal(5, single.QuantityTotalPicked);
            await Until(() => ((PickPageViewModel)pick.BindingContext).PickingSlips.FirstOrDefault()?.IsProcessed == true, "the reloaded list");
            Assert.Empty(Server.HubCalls);
        }

        [Fact]
        public async Task ReceiveAGoodsReceivingVoucher()
        {
            var order = await OrderWithStaff();
            Press(Named<Button>(order, "ReceiveButton"));
            var receive = await OnTop<ReceivePage>();
            await Until(() => Rows(receive, "goodsreceivings").Count == 2, "the vouchers");
            Tap(Rows(receive, "goodsreceivings")[0]);
            var page = await OnTop<ReceiveItemPage>();
            var viewModel = (ReceiveItemPageViewModel)page.BindingContext;
            var voucher = Order.GoodsReceivings[0];
            Assert.Equal("Sam Picker", voucher.ActionedBy);
            Assert.Equal("Jo Smith", voucher.LockedBy);
            await Until(() => viewModel.GoodsReceivingItems.Count == 2 && !viewModel.IsBusy, "the voucher's items");
            var single = Order.GoodsReceivingItems[0];
            var multi = Order.GoodsReceivingItems[1];

            // Process without a delivery note or invoice number raises a warning and opens the
            // balancing panel instead of processing.
            Press(Named<Button>(page, "Process"));
            await Until(() => Output.Contains("Receiving Warning: Please enter a valid Delivery Note or Invoice Number.") && viewModel.IsBalancing, "the missing number's alert");
            // "DN" is refused with a toast on Update, while "DN-100" is accepted.
            Named<Entry>(page, "ParentCodeEntry").Text = "DN";
            Press(Named<Button>(page, "Update"));
            Assert.Contains("Toast: Please enter a valid Delivery Note or Invoice Number.", Output);
            Named<Entry>(page, "ParentCodeEntry").Text = "DN-100";
            Named<Entry>(page, "WaybillNumberEntry").Text = "WB-1";
            Named<Entry>(page, "ExchangeRateEntry").Text = "1.5";
            Named<Entry>(page, "FreightCostEntry").Text = "10";
            Named<Entry>(page, "DutyCostEntry").Text = "2.5";
            Press(Named<Button>(page, "Update"));
            await Until(() => !viewModel.IsBalancing, "the balance to be saved");
            // Each balance field must reach the server, with the entry texts parsed as decimals.
            Assert.Equal(("DN-100", "WB-1", 1.5m, 10m, 2.5m), (voucher.ParentCode, voucher.WaybillNumber, voucher.ExchangeRate, voucher.FreightCost, voucher.DutyCost));

            // With lt 1 the scanned qty sets the line's count (4). With lt 2 each scan adds its
            // qty: 5, then 10.
            Scan("{\"cde\":\"PO2001\",\"pmn\":\"PM-300\",\"b\":\"Gates\",\"c\":\"New\",\"lt\":1,\"qty\":4}");
            await Until(() => single.QuantityThisReceipt == 4 && viewModel.GoodsReceivingItems.Count == 2 && !viewModel.IsBusy, "the single-label receipt");
            Scan("{\"cde\":\"PO2001\",\"pmn\":\"PM-400\",\"b\":\"NGK\",\"c\":\"New\",\"lt\":2,\"qty\":5}");
            await Until(() => multi.QuantityThisReceipt == 5 && viewModel.GoodsReceivingItems.Count == 2 && !viewModel.IsBusy, "the first multi-label receipt");
            Scan("{\"cde\":\"PO2001\",\"pmn\":\"PM-400\",\"b\":\"NGK\",\"c\":\"New\",\"lt\":2,\"qty\":5}");
            await Until(() => multi.QuantityThisReceipt == 10 && viewModel.GoodsReceivingItems.Count == 2 && !viewModel.IsBusy, "the multi label to add");

            // A line without a tote takes a quantity with none chosen, after another line's tote was.
            var list = Named<CollectionView>(page, "goodsreceivingitems");
            // CollectionView rows are not realized here, so a row is built from the ItemTemplate
            // and parented to the list. Switching its BindingContext lets one row stand in for a
            // tap on either item.
            var row = (View)list.ItemTemplate.CreateContent();
            row.Parent = list;
            row.BindingContext = viewModel.GoodsReceivingItems[1];
            Tap(row);
            Named<Picker>(page, "TotePicker").SelectedIndex = 1;
            Press(Named<Button>(page, "Close"));
            row.BindingContext = viewModel.GoodsReceivingItems[0];
            Tap(row);
            Press(Named<Button>(page, "Apply"));
            await Until(() => !viewModel.IsReceiving && !viewModel.IsBusy, "the line without a tote");

            Press(Named<Button>(page, "Process"));
            await Until(() => Output.Contains("Receiving Warning: Please allocate Tote / Pallette"), "the missing tote's alert");
            Answer("Yes");
            Scan("{\"tote\":\"T-02\"}");
            await Until(() => single.Tote == "T-02" && multi.Tote == "T-02" && viewModel.GoodsReceivingItems.Count == 2 && !viewModel.IsBusy, "the tote on every line");

            row.BindingContext = viewModel.GoodsReceivingItems[0];
            Tap(row);
            Assert.True(viewModel.IsReceiving);
            // 7 is refused with a toast; 6 is accepted, and picker index 1 sets the tote T-01 on
            // the line.
            Named<Entry>(page, "QuantityEntry").Text = "7";
            Press(Named<Button>(page, "Apply"));
            Assert.Contains("Toast: Please enter a valid quantity", Output);
            Named<Entry>(page, "QuantityEntry").Text = "6";
            Named<Picker>(page, "TotePicker").SelectedIndex = 1;
            Press(Named<Button>(page, "Apply"));
            await Until(() => single.QuantityThisReceipt == 6 && single.Tote == "T-01" && !viewModel.IsReceiving, "the edited line");

            Answer("Yes");
            Scan("{\"tote\":\"T-77\"}");
            await Until(() => viewModel.GoodsReceivingItems is var items && items.Count == 2 && items[1].Tote == "T-77" && !viewModel.IsBusy, "a tote that is not listed");
            row.BindingContext = viewModel.GoodsReceivingItems[1];
            Tap(row);
            Assert.False(viewModel.IsReceiving);

            Press(Named<Button>(page, "Balance"));
            var invoiceTotal = Named<Entry>(page, "AmountInvoiceTotalEntry");
            invoiceTotal.Text = "100";
            // The received total is 88.35. With an invoice total of 100 the variance is red; with
            // 80 it is 88.35 − 80 = 8.35, shown in green.
            Assert.Equal("88.35", Named<Label>(page, "ReceivedTotalLabel").Text);
            Assert.Equal(Color.Red, Named<Label>(page, "VarianceLabel").TextColor);
            invoiceTotal.Text = "80";
            Assert.Equal("8.35", Named<Label>(page, "VarianceLabel").Text);
            Assert.Equal(Color.Green, Named<Label>(page, "VarianceLabel").TextColor);
            Press(Named<Button>(page, "CloseBalance"));

            // Answering No to the question about the missing invoice total reopens the balancing
            // panel rather than processing.
            Answer("No");
            Press(Named<Button>(page, "Process"));
            await Until(() => Output.Contains("Confirm: Are you sure you wish to continue without entering an Invoice Total?") && viewModel.IsBalancing, "the missing invoice total's question");
            Press(Named<Button>(page, "CloseBalance"));

            // Two Yes answers are queued because this Process raises two prompts before the
            // voucher is processed.
            Answer("Yes");
            Answer("Yes");
            Press(Named<Button>(page, "Process"));
            await OnTop<ReceivePage>();
            Assert.True(voucher.IsProcessed);
            Assert.Equal(8, single.QuantityReceived);
            Assert.Equal("Partially Received", voucher.Status);
        }

        [Fact]
        public async Task PackAnInvoice()
        {
            var order = await OrderWithStaff();
            Press(Named<Button>(order, "PackButton"));
            var pack = await OnTop<PackPage>();
            await Until(() => Rows(pack, "invoices").Count == 2, "the invoices");
            // Scanning an invoice code on the invoices page opens that invoice's items directly.
            Scan("{\"cde\":\"INV3001\"}");
            var page = await OnTop<PackItemPage>();
            var viewModel = (PackItemPageViewModel)page.BindingContext;
            var invoice = Order.Invoices[0];
            Assert.Equal("Sam Picker", invoice.ActionedBy);
            await Until(() => viewModel.InvoiceItems.Count == 2 && !viewModel.IsBusy, "the invoice's items");

            // The pack page's buttons are found by their Text, not by name.
            Press(Descendants(page).OfType<Button>().First(b => b.Text == "Process"));
            await Until(() => Output.Contains("Invoicing Error: There are no items available to invoice."), "the empty invoice's alert");

            // This lt 2 scan of 4 on the PM-200 line is refused with a toast, and the line stays
            // at 0.
            Scan("{\"cde\":\"INV3001\",\"pmn\":\"PM-200\",\"b\":\"SKF\",\"c\":\"New\",\"lt\":2,\"qty\":4}");
            Assert.Contains("Toast: Please enter a valid quantity", Output);
            Assert.Equal(0, viewModel.InvoiceItems[1].QuantityThisInvoice);

            Scan("{\"cde\":\"INV3001\",\"pmn\":\"PM-100\",\"b\":\"Bosch\",\"c\":\"New\",\"lt\":1,\"qty\":5}");
            await Until(() => Order.InvoiceItems[0].QuantityThisInvoice == 5 && viewModel.InvoiceItems.Count == 2 && !viewModel.IsBusy, "the scanned line");

            // The pack lines sit in a StackLayout inside the page's only ScrollView, not in a
            // CollectionView, so the rows are taken from its children.
            var rows = ((StackLayout)((ScrollView)Descendants(page).OfType<ScrollView>().Single()).Content).Children;
            Tap(rows[1]);
            Assert.True(viewModel.IsPacking);
            var quantity = Descendants(page).OfType<DecimalEntry>().Single();
            quantity.Text = "4";
            Press(Descendants(page).OfType<Button>().First(b => b.Text == "Apply"));
            // Splitting the output on the toast text gives n + 1 pieces. Two toasts, the refused
            // scan and this 4, give Length − 1 = 2.
            Assert.Equal(2, Output.Split("Toast: Please enter a valid quantity").Length - 1);
            quantity.Text = "3";
            Press(Descendants(page).OfType<Button>().First(b => b.Text == "Apply"));
            await Until(() => Order.InvoiceItems[1].QuantityThisInvoice == 3 && !viewModel.IsPacking, "the edited line");

            Answer("Yes");
            Press(Descendants(page).OfType<Button>().First(b => b.Text == "Process"));
            await OnTop<PackPage>();
            Assert.True(invoice.IsProcessed);
            Assert.Equal(4, Order.InvoiceItems[1].QuantityDelivered);

            await Until(() => Rows(pack, "invoices").Count == 2, "the reloaded invoices");
            // The camera button passes the page name as its parameter. The scan it asks for stays
            // pending until the Answer below.
            Press(Descendants(pack).OfType<ImageButton>().First(b => (string)b.CommandParameter == "PackPage"));
            // Opening INV3002 by tap, while the camera request is still pending, puts another page
            // on top before the camera replies.
            Tap(Rows(pack, "invoices")[1]);
            var opened = await OnTop<PackItemPage>();
            Assert.Equal("INV3002", ((PackItemPageViewModel)opened.BindingContext).Invoice.Code);

            // The camera opened on the invoices page answers there, whatever page is on top now.
            Answer("{\"cde\":\"INV3002\"}");
            await Until(() => Output.Contains("Invoicing Error: Invoice INV3002 could not be found"), "the camera's scan on the invoices page");
        }

        [Fact]
        public async Task LinkedWebPageIsToldEachStep()
        {
            var tabs = await StartLoggedIn();
            // The static hub connection is captured before more pages open, so the test can later
            // see that it was closed.
            var tabsConnection = ViewModelBase._hubConnection;
            // Scanning a Token links the browser session web-9, and the server records the hub
            // calls made for it under that key.
            Scan("{\"Token\":\"web-9\"}");
            await OpenPickingSlip(await OrderWithStaff(tabs));

            // The wait is for the last expected call; the full list is then compared in order:
            // navigate to fulfilment 100, select tab 1, refresh the picking slips grid, edit row
            // 1.
            await Until(() => Server.HubCalls.TryGetValue("web-9", out var calls) && calls.Contains("EditGridItem(#picking-slips-grid, 1)"), "the grid row to be edited");
            Assert.Equal(new[] { "Navigate(fulfilment, 100)", "SelectTab(.tabstrip, 1)", "RefreshGrid(#picking-slips-grid)", "EditGridItem(#picking-slips-grid, 1)" }, Server.HubCalls["web-9"]);
            // The pages opened since have each replaced the shared connection, and closed the one before.
            await Until(() => tabsConnection.State == HubConnectionState.Disconnected, "the tabs' hub connection to close");
        }
    }
}
