// Stand-in for Prism's application class, container registry and page navigation service
// (Prism.Forms with its container), which no registry here serves: only the members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterForNavigation<TView>() where TView : Page;
        IContainerRegistry RegisterForNavigation<TView, TViewModel>() where TView : Page;
    }

    /// <summary>
    /// Makes pages and view models through their greediest constructor whose parameters are all
    /// registered types, the navigation service, or optional.
    /// </summary>
    public class Container : IContainerRegistry
    {
        readonly Dictionary<Type, Type> _singletonTypes = new Dictionary<Type, Type>();
        readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        internal readonly Dictionary<string, Type> Views = new Dictionary<string, Type>();
        internal readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();
        internal INavigationService NavigationService { get; set; }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _singletonTypes[typeof(TFrom)] = typeof(TTo);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>() where TView : Page
        {
            Views[typeof(TView).Name] = typeof(TView);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>() where TView : Page
        {
            RegisterForNavigation<TView>();
            ViewModels[typeof(TView)] = typeof(TViewModel);
            return this;
        }

        bool CanResolve(Type type) => type == typeof(INavigationService) || _singletonTypes.ContainsKey(type);

        public object Resolve(Type type)
        {
            if (type == typeof(INavigationService)) return NavigationService;
            if (_singletonTypes.TryGetValue(type, out var implementation))
            {
                if (!_singletons.TryGetValue(type, out var instance))
                {
                    instance = Create(implementation);
                    _singletons[type] = instance;
                }
                return instance;
            }
            return Create(type);
        }

        object Create(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .First(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.IsOptional));
            var arguments = constructor.GetParameters()
                .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                .ToArray();
            return constructor.Invoke(arguments);
        }
    }
}

namespace Prism.Navigation
{
    using Prism.Ioc;

    /// <summary>
    /// "/NavigationPage/X" makes a NavigationPage rooted at X the application's MainPage; a plain
    /// name pushes that page. View models get Initialize and OnNavigatedTo, pages left get
    /// OnNavigatedFrom, and pages popped or replaced get Destroy, on the page and its view model.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        readonly Container _container;
        readonly Application _application;

        public PageNavigationService(Container container, Application application)
        {
            _container = container;
            _application = application;
        }

        /// <summary>
        /// Throws InvalidCastException when MainPage is not a NavigationPage, where Prism would
        /// navigate modally from the current page instead.
        /// </summary>
        NavigationPage Navigation => (NavigationPage)_application.MainPage;

        public Task NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task NavigateAsync(string name, INavigationParameters parameters)
        {
            if (name.StartsWith("/"))
            {
                // Only the first and last segments count, so "/NavigationPage/A/B" makes a
                // NavigationPage rooted at B alone, where Prism would build A and push B onto it.
                var segments = name.Trim('/').Split('/');
                var leaving = _application.MainPage is NavigationPage old ? old.Navigation.NavigationStack.Reverse().ToList() : new List<Page>();
                var page = CreatePage(segments.Last(), parameters);
                _application.MainPage = segments[0] == nameof(NavigationPage) ? new NavigationPage(page) : page;
                foreach (var left in leaving)
                {
                    Notify(left, parameters, NavigationMode.New, (aware, p) => aware.OnNavigatedFrom(p));
                    Destroy(left);
                }
                Notify(page, parameters, NavigationMode.New, (aware, p) => aware.OnNavigatedTo(p));
            }
            else
            {
                var from = Navigation.CurrentPage;
                var page = CreatePage(name, parameters);
                await Navigation.PushAsync(page);
                Notify(from, parameters, NavigationMode.New, (aware, p) => aware.OnNavigatedFrom(p));
                Notify(page, parameters, NavigationMode.New, (aware, p) => aware.OnNavigatedTo(p));
            }
        }

        public async Task GoBackAsync()
        {
            var from = Navigation.CurrentPage;
            await Navigation.PopAsync();
            Left(new[] { from });
        }

        public async Task GoBackToRootAsync()
        {
            var popped = Navigation.Navigation.NavigationStack.Skip(1).Reverse().ToList();
            await Navigation.PopToRootAsync();
            Left(popped);
        }

        void Left(IEnumerable<Page> popped)
        {
            foreach (var page in popped)
            {
                Notify(page, null, NavigationMode.Back, (aware, p) => aware.OnNavigatedFrom(p));
                Destroy(page);
            }
            Notify(Navigation.CurrentPage, null, NavigationMode.Back, (aware, p) => aware.OnNavigatedTo(p));
        }

        Page CreatePage(string name, INavigationParameters parameters)
        {
            // The whole name is the key, so an unregistered name, or Prism's forms "A/B" and
            // "A?x=1", throws KeyNotFoundException. Prism would take those forms as a deep link or
            // a query string, and would report failures in its navigation result rather than
            // throw.
            var page = (Page)_container.Resolve(_container.Views[name]);
            var pages = new List<Page> { page };
            if (page is TabbedPage tabbed) pages.AddRange(tabbed.Children);
            foreach (var each in pages)
            {
                // Initialize goes only to the binding context, as do the events in Notify, whereas
                // Prism also calls them on a page that implements the interfaces.
                if (_container.ViewModels.TryGetValue(each.GetType(), out var viewModelType))
                    each.BindingContext = _container.Resolve(viewModelType);
                (each.BindingContext as IInitialize)?.Initialize(new NavigationParameters(parameters, NavigationMode.New));
            }
            return page;
        }

        /// <summary>
        /// A TabbedPage passes the event on to its current tab.
        /// </summary>
        static void Notify(Page page, INavigationParameters parameters, NavigationMode mode, Action<INavigatedAware, INavigationParameters> action)
        {
            var pages = page is TabbedPage tabbed ? new[] { page, tabbed.CurrentPage } : new[] { page };
            foreach (var each in pages)
            {
                if (each?.BindingContext is INavigatedAware aware)
                    action(aware, new NavigationParameters(parameters, mode));
            }
        }

        static void Destroy(Page page)
        {
            var pages = page is TabbedPage tabbed ? new[] { page }.Concat(tabbed.Children) : new[] { page };
            foreach (var each in pages)
            {
                (each as IDestructible)?.Destroy();
                (each.BindingContext as IDestructible)?.Destroy();
            }
        }
    }
}

namespace Prism
{
    using Prism.Ioc;

    public abstract class PrismApplication : Application
    {
        public Container Container { get; } = new Container();

        protected INavigationService NavigationService { get; }

        protected PrismApplication()
        {
            NavigationService = Container.NavigationService = new PageNavigationService(Container, this);
            RegisterTypes(Container);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
