// Stand-in for the Prism.Forms package (no registry here serves it): navigation parameters and interfaces,
// and the page navigation service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        object this[string key] { get; }
        T GetValue<T>(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value) => _values[key] = value;

        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        public T GetValue<T>(string key)
        {
            var value = this[key];
            return value == null ? default : value is T t ? t : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    // Bound to an element (a page, or a view whose page is looked up when used), or to none (the app's).
    class PageNavigationService : INavigationService
    {
        readonly Element _owner;

        public PageNavigationService(Element owner)
        {
            _owner = owner;
        }

        Page BoundPage()
        {
            var e = _owner;
            while (e != null && !(e is Page))
                e = e.Parent;
            return e as Page;
        }

        // The top modal page, else the main page.
        internal static Page TopPage()
        {
            var main = Application.Current.MainPage;
            var modals = main?.Navigation.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                // Prism also puts the navigation mode into the parameters it passes, where
                // GetNavigationMode reads it, but nothing here adds it.
                var merged = new NavigationParameters();
                var names = new List<string>();
                foreach (var segment in name.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = segment.Split('?', 2);
                    names.Add(parts[0]);
                    foreach (var pair in parts.Length > 1 ? parts[1].Split('&', StringSplitOptions.RemoveEmptyEntries) : new string[0])
                    {
                        var kv = pair.Split('=', 2);
                        merged.Add(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "");
                    }
                }
                if (parameters != null)
                    foreach (var kv in parameters)
                        merged.Add(kv.Key, kv.Value);

                var page = Build(names, 0);
                var app = Application.Current;
                Page left = null;
                if (app.MainPage == null)
                    app.MainPage = page;
                else if (name.StartsWith("/"))
                {
                    // An absolute name starts a new stack: the page replaces the main page and its modals.
                    left = TopPage();
                    app.MainPage = page;
                }
                else
                {
                    var bound = BoundPage();
                    left = bound ?? TopPage();
                    if (useModalNavigation == true || !(bound?.Parent is NavigationPage navigation))
                        await app.MainPage.Navigation.PushModalAsync(page, animated);
                    else
                        await navigation.PushAsync(page, animated);
                }
                if (left != null)
                    Notify(left, false, merged);
                Notify(page, true, merged);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Fail($"NavigateAsync(\"{name}\")", e);
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var page = BoundPage();
                Page popped;
                if (useModalNavigation == true || !(page?.Parent is NavigationPage navigation) || navigation.RootPage == page)
                {
                    var nav = Application.Current.MainPage.Navigation;
                    if (nav.ModalStack.Count == 0)
                        throw new InvalidOperationException("there is no modal page to close");
                    popped = await nav.PopModalAsync(animated);
                }
                else
                    popped = await navigation.PopAsync(animated);
                if (popped != null)
                    Notify(popped, false, parameters);
                Notify(TopPage(), true, parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Fail("GoBackAsync", e);
            }
        }

        static INavigationResult Fail(string what, Exception e)
        {
            Console.Error.WriteLine($"Prism: {what} failed: {e}");
            return new NavigationResult { Success = false, Exception = e };
        }

        // "NavigationPage" wraps the page built from the rest; a MasterDetailPage takes the rest as its Detail.
        static Page Build(List<string> names, int index)
        {
            if (!ContainerRegistry.Pages.TryGetValue(names[index], out var type))
                throw new InvalidOperationException($"\"{names[index]}\" is not registered for navigation");
            bool wraps = typeof(NavigationPage).IsAssignableFrom(type);
            var page = (Page)(wraps ? Activator.CreateInstance(type, Build(names, index + 1)) : Activator.CreateInstance(type));
            if (page.BindingContext == null)
                ViewModelLocator.Autowire(page);
            // Here, later segments can only become a MasterDetailPage's Detail. In Prism, segments
            // after a NavigationPage are pushed onto its stack, so NavigationPage/A/B shows B
            // above A, while here it throws.
            if (!wraps && index + 1 < names.Count)
                ((page as MasterDetailPage) ?? throw new NotSupportedException($"cannot navigate past {names[index]}")).Detail = Build(names, index + 1);
            return page;
        }

        // Reaches the view models of the page, its NavigationPage.CurrentPage and MasterDetailPage.Detail chain.
        static void Notify(Page page, bool to, INavigationParameters parameters)
        {
            var done = new List<INavigatedAware>();
            while (page != null)
            {
                // Only the binding context is notified, while Prism also calls these methods on
                // the page itself when the page implements the interface.
                if (page.BindingContext is INavigatedAware aware && !done.Contains(aware))
                {
                    done.Add(aware);
                    if (to)
                        aware.OnNavigatedTo(parameters);
                    else
                        aware.OnNavigatedFrom(parameters);
                }
                page = page is NavigationPage navigation ? navigation.CurrentPage : page is MasterDetailPage masterDetail ? masterDetail.Detail : null;
            }
        }
    }
}
