using System.Linq;
using System.Threading.Tasks;
using GalveTro.Core.Data;
using GalveTro.Core.ViewModels;
using GalveTro.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace GalveTro.Tests
{
    /// <summary>
    /// Jobs 1 to 5: register, log in, refresh, unregister, and the Home tab.
    /// </summary>
    public class AccountJobTests : JobTest
    {
        /// <summary>
        /// An empty code is refused by the app before any request is made, so the toast is already
        /// in Output when Press returns and the server has no device yet.
        /// </summary>
        [Fact]
        public async Task RegisterThisDevice()
        {
            Start();
            var register = await OpenRegisterPage();

            Press(Named<Button>(register, "RegisterButton"));
            Assert.Contains("Toast: Please enter a Customer Registration Code", Output);
            Assert.Empty(Server.Devices);

            // An unknown code does reach the server; its Error text comes back inside the alert,
            // and the register page stays on top.
            Named<Entry>(register, "CustomerCodeEntry").Text = "NOPE";
            Press(Named<Button>(register, "RegisterButton"));
            await Until(() => Output.Contains("Registration Error: Unable to register device - Unknown registration code NOPE"), "the unknown code's alert");
            Assert.Same(register, Top);

            // A known code is stored locally with the seed's API token, recorded as exactly one
            // device on the server, and the login page shows the registration's name.
            Named<Entry>(register, "CustomerCodeEntry").Text = "ACME";
            Press(Named<Button>(register, "RegisterButton"));
            var login = await OnTop<LoginPage>();
            Assert.Equal("acme-api-token", new RegistrationStore().GetRegistration("ACME").APIToken);
            Assert.Single(Server.Devices);
            Assert.Equal("Acme Industrial", Named<Label>(login, "RegistrationName").Text);
        }

        /// <summary>
        /// With two registrations stored, the registration picker is shown instead of a single
        /// name.
        /// </summary>
        [Fact]
        public async Task LogInWithTheChosenRegistration()
        {
            Start();
            await Register("ACME");
            await Register("GLOBEX");
            var login = await OnTop<LoginPage>();
            var picker = Named<Picker>(login, "RegistrationPicker");
            Assert.True(picker.IsVisible);

            // An empty username is refused at once with a toast, with no wait needed.
            Press(Named<Button>(login, "LoginButton"));
            Assert.Contains("Toast: Please enter a Username / Email", Output);

            // The test relies on picker index 1 being GLOBEX, the second code registered, since
            // Ann's login only succeeds against that customer.
            picker.SelectedIndex = 1;
            Named<Entry>(login, "UserEmailEntry").Text = "ann@globex.example";
            Named<Entry>(login, "PasswordEntry").Text = "wrong";
            Press(Named<Button>(login, "LoginButton"));
            await Until(() => Output.Contains("Login Error: Invalid user or password"), "the wrong password's alert");
            // WaitIdle lets the failed attempt finish before checking that the login page is still
            // the one on top.
            await WaitIdle(login);
            Assert.Same(login, Top);

            // After login, the CustomerCode preference and the cached customer record both show
            // which registration was used.
            var tabs = await LogIn("ann@globex.example", "secret2");
            Assert.Equal(new[] { "Home", "Fulfilment", "About" }, tabs.Children.Select(c => c.Title));
            Assert.Equal("GLOBEX", Preferences.Get("CustomerCode", null));
            Assert.Equal("Ann Lee", new CustomerRepository().Get("GLOBEX").UserName);
        }

        [Fact]
        public async Task RefreshTheRegistration()
        {
            Start();
            await Register("ACME");
            // The server reads the seed on each request, so renaming the first customer, ACME
            // here, changes what /refresh answers. The last check is that the view model's
            // selected registration is still the entry at its selected index.
            Server.Seed.Customers[0].Name = "Acme Renamed";
            Press(Named<Button>(Top, "RefreshButton"));
            await Until(() => Named<Label>(Top, "RegistrationName").Text == "Acme Renamed", "the page to show the server's answer");
            Assert.Equal("Acme Renamed", new RegistrationStore().GetRegistration("ACME").Name);
            var viewModel = (LoginPageViewModel)Top.BindingContext;
            Assert.Same(viewModel.Registrations[viewModel.SelectedRegistrationIndex], viewModel.SelectedRegistration);
        }

        [Fact]
        public async Task UnregisterAfterConfirming()
        {
            Start();
            await Register("ACME");
            await Register("GLOBEX");
            var login = await OnTop<LoginPage>();

            // No leaves both registrations stored, and the prompt text names Acme Industrial as
            // the one being removed.
            Answer("No");
            Press(Named<Button>(login, "UnregisterButton"));
            Assert.Contains("Unregister: Are you sure you wish to unregister Acme Industrial ?", Output);
            Assert.Equal(2, new RegistrationStore().GetRegistrations().Count);

            // Yes removes ACME from the local store and from the server's Devices. With one
            // registration left, the picker hides and the name label shows.
            Answer("Yes");
            Press(Named<Button>(login, "UnregisterButton"));
            await Until(() => new RegistrationStore().GetRegistrations().Count == 1, "ACME to go");
            Assert.Equal("GLOBEX", Assert.Single(Server.Devices.Values).CustomerCode);
            await WaitIdle(login);
            Assert.False(Named<Picker>(login, "RegistrationPicker").IsVisible);
            Assert.True(Named<Label>(login, "RegistrationName").IsVisible);

            // Removing the last registration sends the app back to the register page.
            Answer("Yes");
            Press(Named<Button>(login, "UnregisterButton"));
            await OnTop<RegisterPage>();
            Assert.Empty(new RegistrationStore().GetRegistrations());
        }

        [Fact]
        public async Task HomeShowsTheCustomerAndLinksTheWebPage()
        {
            // Home shows the ACME customer and Jo after the shared login helper.
            var tabs = await StartLoggedIn();
            var home = (HomePage)tabs.Children[0];
            Assert.Equal("Acme Industrial", Named<Label>(home, "CustomerName").Text);
            Assert.Equal("ACME", Named<Label>(home, "CustomerCode").Text);
            Assert.Equal("Jo Smith", Named<Label>(home, "UserName").Text);
            Assert.NotNull(Named<Image>(home, "CustomerLogo").Source);

            // The queued JSON is what the scan button reads; its Token becomes the SessionToken
            // preference and links the web page.
            Answer("{\"Token\":\"web-1\"}");
            Press(Named<ImageButton>(home, "ScanButton"));
            await Until(() => Named<Button>(home, "UnlinkButton").IsVisible, "the web page to be linked");
            Assert.Equal("web-1", Preferences.Get("SessionToken", null));

            // Unlink clears both the link flag and the preference before Press returns, so these
            // checks need no wait.
            Press(Named<Button>(home, "UnlinkButton"));
            Assert.False(((HomePageViewModel)home.BindingContext).BrowserLinked);
            Assert.Null(Preferences.Get("SessionToken", null));

            Press(Named<Button>(home, "LogoutButton"));
            await OnTop<LoginPage>();
        }
    }
}
