using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalveTro.Stubs;
using GalveTro.UI.Views;
using Xamarin.Forms;

namespace GalveTro.Tests
{
    /// <summary>
    /// Drives the app's pages as a person would: typing, pressing, tapping, picking, answering and
    /// scanning.
    /// </summary>
    public abstract class JobTest : ServerTest
    {
        protected static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        protected static T Named<T>(Page page, string name) where T : Element => page.FindByName<T>(name);

        protected static void Press(Element button) => ((IButtonController)button).SendClicked();

        protected static void Tap(View row) => row.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(row);

        protected static void Toolbar(Page page, string text) => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate();

        protected static void Answer(string answer) => DeviceInput.Enqueue(answer);

        protected void Scan(string barcode) => MessagingCenter.Send(App, "ScanBarcode", barcode);

        protected async Task<T> OnTop<T>() where T : Page
        {
            await Until(() => Top is T, $"{typeof(T).Name} on top");
            return (T)Top;
        }

        /// <summary>
        /// Waits as a person would for the Fulfilment tab's staff and totes to load.
        /// </summary>
        protected async Task Loaded(FulfilmentPage page)
        {
            var viewModel = (Core.ViewModels.ViewModelBase)page.BindingContext;
            await Until(() => viewModel.Staff?.Count > 0 && viewModel.TotePallets?.Count > 0 && !viewModel.IsBusy, "the staff and totes");
        }

        protected async Task WaitIdle(Page page) => await Until(() => !((Core.ViewModels.ViewModelBase)page.BindingContext).IsBusy, $"{page.GetType().Name} to finish");

        /// <summary>
        /// Presses the login page's visible Register button.
        /// </summary>
        protected async Task<RegisterPage> OpenRegisterPage()
        {
            var login = await OnTop<LoginPage>();
            Press(Descendants(login).OfType<Button>().First(b => b.Text == "Register" && ((VisualElement)b.Parent).IsVisible));
            return await OnTop<RegisterPage>();
        }

        /// <summary>
        /// Registers this device with the customer code from the register page.
        /// </summary>
        protected async Task Register(string code)
        {
            var register = await OpenRegisterPage();
            Named<Entry>(register, "CustomerCodeEntry").Text = code;
            Press(Named<Button>(register, "RegisterButton"));
            await OnTop<LoginPage>();
        }

        protected async Task<MainPage> LogIn(string email, string password)
        {
            var login = await OnTop<LoginPage>();
            Named<Entry>(login, "UserEmailEntry").Text = email;
            Named<Entry>(login, "PasswordEntry").Text = password;
            Press(Named<Button>(login, "LoginButton"));
            return await OnTop<MainPage>();
        }

        /// <summary>
        /// From the app's start: registered with ACME and logged in as Jo.
        /// </summary>
        protected async Task<MainPage> StartLoggedIn()
        {
            Start();
            await Register("ACME");
            return await LogIn("jo@acme.example", "secret");
        }

        /// <summary>
        /// From the app's start: the Fulfilment tab with an order found and a staff member chosen
        /// by badge.
        /// </summary>
        protected async Task<FulfilmentPage> OrderWithStaff() => await OrderWithStaff(await StartLoggedIn());

        protected async Task<FulfilmentPage> OrderWithStaff(MainPage tabs)
        {
            var page = (FulfilmentPage)tabs.Children[1];
            tabs.CurrentPage = page;
            await Loaded(page);
            Named<Entry>(page, "FulfilmentCodeEntry").Text = "FF1001";
            Press(Named<Button>(page, "FindButton"));
            await Until(() => Named<Label>(page, "OrderCode").Text == "FF1001", "the order to show");
            await WaitIdle(page);
            Scan("BADGE-1");
            return page;
        }

        protected static List<View> Rows(Page page, string list) => Named<StackLayout>(page, list).Children.ToList();
    }
}
