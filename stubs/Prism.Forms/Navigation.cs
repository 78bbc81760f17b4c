// Stand-in for Prism.Forms (written from the app's callers): URI navigation over Xamarin.Forms pages, parameters and view-model lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters navigationParameters, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        int Count { get; }
        /// <summary>The value, or null when the key is missing.</summary>
        object this[string key] { get; }
    }

    /// <summary>
    /// Prism's NavigationMode also has Forward and Refresh; only these two are ever set here.
    /// </summary>
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>Reads "key=value&amp;key2=value2"; values stay strings.</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                Add(Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i)), i < 0 ? null : Uri.UnescapeDataString(pair.Substring(i + 1)));
            }
        }

        // Kept apart from the entries, so Count and enumeration show only what callers added.
        internal NavigationMode Mode { get; set; } = NavigationMode.New;

        public int Count => _entries.Count;

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class INavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) =>
            (parameters as NavigationParameters)?.Mode ?? NavigationMode.New;
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
        public override string ToString() => Success ? "Success" : $"Failed: {Exception?.Message}";
    }

    /// <summary>
    /// Navigates from its page (a page created with this service); with no page, or once that page has left the app,
    /// from the page now showing. Absolute URIs ("/A/B", "scheme:///A/B") replace Application.MainPage.
    /// </summary>
    class PageNavigationService : INavigationService
    {
        static readonly ConditionalWeakTable<object, object> Destroyed = new ConditionalWeakTable<object, object>();
        readonly Page _page;

        public PageNavigationService(Page page) => _page = page;

        static Application App => Application.Current;

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters navigationParameters, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                var path = name.Contains("://") ? name.Substring(name.IndexOf("://", StringComparison.Ordinal) + 3) : name;
                var absolute = path.StartsWith("/");
                var source = absolute ? Showing() : Source();
                var removed = new List<Page>();
                var created = new List<(Page Page, NavigationParameters Parameters)>();
                Page current = absolute ? null : source, root = null;
                foreach (var segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var q = segment.IndexOf('?');
                    var parameters = Merge(new NavigationParameters(q < 0 ? null : segment.Substring(q + 1)), navigationParameters, NavigationMode.New);
                    var page = CreatePage(q < 0 ? segment : segment.Substring(0, q));
                    if (page is TabbedPage tabbed && parameters["selectedTab"] is string tab)
                        tabbed.CurrentPage = tabbed.Children.FirstOrDefault(c => Matches(c, tab) || c is NavigationPage n && Matches(n.RootPage, tab)) ?? tabbed.CurrentPage;
                    if (current == null) root = page;
                    current = current == null ? page : await Place(current, page, useModalNavigation, animated, removed);
                    created.Add((page, parameters));
                }
                if (root != null)
                {
                    // The whole new chain is built first; it then replaces the modal pages and MainPage showing now.
                    while (App.MainPage?.Navigation.ModalStack.Count > 0)
                        removed.Add(await App.MainPage.Navigation.PopModalAsync(false));
                    if (App.MainPage != null) removed.Add(App.MainPage);
                    App.MainPage = root;
                }
                if (source != null) Notify(source, a => a.OnNavigatedFrom(Merge(null, navigationParameters, NavigationMode.New)), new HashSet<object>());
                foreach (var page in removed) DestroyTree(page);
                var seen = new HashSet<object>();
                foreach (var (page, parameters) in created)
                {
                    Notify(page, a => a.OnNavigatedTo(parameters), seen);
                    if (page is TabbedPage tabs)
                        foreach (var child in tabs.Children)
                        {
                            Notify(child, a => a.OnNavigatedTo(parameters), seen);
                            if (child is NavigationPage np && np.CurrentPage != null) Notify(np.CurrentPage, a => a.OnNavigatedTo(parameters), seen);
                        }
                }
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            try
            {
                var source = Source();
                var merged = Merge(null, parameters, NavigationMode.Back);
                Page removed;
                if (source?.Parent is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1)
                    removed = await nav.PopAsync();
                else if (App.MainPage?.Navigation.ModalStack.Count > 0)
                    removed = await App.MainPage.Navigation.PopModalAsync();
                else
                    throw new InvalidOperationException("There is no page to go back to.");
                Notify(source, a => a.OnNavigatedFrom(merged), new HashSet<object>());
                DestroyTree(removed);
                Notify(Showing(), a => a.OnNavigatedTo(merged), new HashSet<object>());
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }

        /// <summary>Puts <paramref name="page"/> where a relative step from <paramref name="current"/> leads.</summary>
        static async Task<Page> Place(Page current, Page page, bool? useModal, bool animated, List<Page> removed)
        {
            if (current is NavigationPage stack && !(page is NavigationPage))
            {
                await stack.PushAsync(page, animated);
                return page;
            }
            // From a master-detail page, its master or its detail, the page becomes the detail; so does a
            // NavigationPage opened from deeper inside the detail. The drawer closes.
            var mdp = current as MasterDetailPage ?? current.Parent as MasterDetailPage ?? (page is NavigationPage ? Ancestor<MasterDetailPage>(current) : null);
            if (mdp != null)
            {
                if (mdp.Detail != null) removed.Add(mdp.Detail);
                mdp.Detail = page;
                // The drawer always closes here; Prism leaves it open when the master-detail page
                // or its view model implements IMasterDetailPageOptions with
                // IsPresentedAfterNavigation true.
                mdp.IsPresented = false;
                return page;
            }
            var nav = useModal != true ? current.Parent as NavigationPage : null;
            if (nav != null && !(page is NavigationPage))
                await nav.PushAsync(page, animated);
            else
                await App.MainPage.Navigation.PushModalAsync(page, animated);
            return page;
        }

        static Page CreatePage(string name)
        {
            if (!PrismContainer.Pages.TryGetValue(name, out var type))
                throw new InvalidOperationException($"No page is registered for navigation with the name '{name}'.");
            var page = (Page)ContainerLocator.Container.Resolve(type);
            if (ViewModelLocator.GetAutowireViewModel(page) == null) ViewModelLocator.SetAutowireViewModel(page, true);
            return page;
        }

        static bool Matches(Page page, string name) =>
            page != null && (page.GetType().Name == name || PrismContainer.Pages.TryGetValue(name, out var t) && t == page.GetType());

        static NavigationParameters Merge(NavigationParameters into, INavigationParameters extra, NavigationMode mode)
        {
            into = into ?? new NavigationParameters();
            if (extra != null)
                foreach (var e in extra) into.Add(e.Key, e.Value);
            into.Mode = mode;
            return into;
        }

        Page Source() => _page != null && InApp(_page) ? _page : Showing();

        static bool InApp(Element element)
        {
            while (element.Parent != null) element = element.Parent;
            return element is Application;
        }

        static T Ancestor<T>(Element element) where T : Element
        {
            for (var e = element.Parent; e != null; e = e.Parent)
                if (e is T t) return t;
            return null;
        }

        /// <summary>The page the user sees: top modal page, else MainPage, down through details, stacks and tabs.</summary>
        static Page Showing()
        {
            var page = App?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App?.MainPage;
            while (true)
            {
                var inner = page is MasterDetailPage m ? m.Detail : page is NavigationPage n ? n.CurrentPage : page is TabbedPage t ? t.CurrentPage : null;
                if (inner == null) return page;
                page = inner;
            }
        }

        /// <summary>The view model (own binding context, not one inherited from the parent) and the page itself.</summary>
        static IEnumerable<object> Targets(Page page)
        {
            if (page == null) yield break;
            yield return page;
            if (page.IsSet(BindableObject.BindingContextProperty) && page.BindingContext != null)
                yield return page.BindingContext;
        }

        static void Notify(Page page, Action<INavigationAware> action, HashSet<object> seen)
        {
            foreach (var target in Targets(page))
                if (target is INavigationAware aware && seen.Add(target)) action(aware);
        }

        static void DestroyTree(Page page)
        {
            var children = page is NavigationPage n ? n.Navigation.NavigationStack.Reverse() : page is TabbedPage t ? t.Children
                : page is MasterDetailPage m ? new[] { m.Master, m.Detail } : Enumerable.Empty<Page>();
            foreach (var child in children.Where(c => c != null).ToList()) DestroyTree(child);
            foreach (var target in Targets(page))
                if (target is IDestructible d && !Destroyed.TryGetValue(target, out _))
                {
                    Destroyed.Add(target, null);
                    d.Destroy();
                }
        }
    }
}
