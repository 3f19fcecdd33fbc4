/*
 * Sets up and starts the app. Prism first calls RegisterTypes, which fills its container with the
 * cache service and each navigable page. It then calls OnInitialized, which loads the XAML and
 * opens the login page. Pages are reached by name through the navigation service, so a page left
 * out of RegisterTypes cannot be navigated to.
 */
using GalveTro.Core.Services;
using GalveTro.Core.Services.Contracts;
using GalveTro.Core.ViewModels;
using GalveTro.UI.Views;
using Prism;
using Prism.Ioc;

namespace GalveTro.UI
{
    /// <summary>
    /// The application the phone's host loads: registers the services and pages, then opens the
    /// login page.
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // The leading slash makes the navigation absolute, so LoginPage sits on a fresh
            // NavigationPage with nothing under it.
            await NavigationService.NavigateAsync("/NavigationPage/LoginPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // As a singleton, CacheService's constructor, which sets the barrel's application id,
            // runs only once.
            containerRegistry.RegisterSingleton<ICacheService, CacheService>();

            containerRegistry.RegisterForNavigation<RegisterPage, RegisterPageViewModel>();
            containerRegistry.RegisterForNavigation<LoginPage, LoginPageViewModel>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<HomePage, HomePageViewModel>();
            containerRegistry.RegisterForNavigation<FulfilmentPage, FulfilmentPageViewModel>();
            containerRegistry.RegisterForNavigation<AboutPage, AboutPageViewModel>();
            containerRegistry.RegisterForNavigation<PickPage, PickPageViewModel>();
            containerRegistry.RegisterForNavigation<PickItemPage, PickItemPageViewModel>();
            containerRegistry.RegisterForNavigation<ReceivePage, ReceivePageViewModel>();
            containerRegistry.RegisterForNavigation<ReceiveItemPage, ReceiveItemPageViewModel>();
            containerRegistry.RegisterForNavigation<PackPage, PackPageViewModel>();
            containerRegistry.RegisterForNavigation<PackItemPage, PackItemPageViewModel>();
        }
    }
}
