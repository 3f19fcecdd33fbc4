// Stand-in for Prism's navigation types (Prism.Forms), which no registry here serves: only the
// members the app calls.
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);
        Task NavigateAsync(string name, INavigationParameters parameters);
        Task GoBackAsync();
        Task GoBackToRootAsync();
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Null for a key that is not there.
        /// </summary>
        object this[string key] { get; }

        bool TryGetValue<T>(string key, out T value);

        NavigationMode NavigationMode { get; }
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public NavigationParameters() { }

        internal NavigationParameters(INavigationParameters parameters, NavigationMode mode)
        {
            if (parameters != null)
            {
                foreach (var pair in parameters) _values[pair.Key] = pair.Value;
            }
            NavigationMode = mode;
        }

        public NavigationMode NavigationMode { get; }

        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// Throws ArgumentException on a repeated key, whereas Prism's parameters keep a list and
        /// accept duplicates.
        /// </summary>
        public void Add(string key, object value) => _values.Add(key, value);

        /// <summary>
        /// True only when the stored value already is a T, whereas Prism also converts values such
        /// as strings.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            if (_values.TryGetValue(key, out var found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) => parameters.NavigationMode;
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }
}
