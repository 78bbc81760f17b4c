// Stand-in for what Xamarin.Forms' Android renderers do for pages (Xamarin.Forms.Platform.Android): every element
// of the application gets a platform (IsPlatformEnabled, which also releases alerts a page queued), and the page
// that comes on screen - a new MainPage, a pushed or popped page, a selected tab, a new detail page, a modal page -
// gets Appearing, while the one it covers gets Disappearing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    sealed class ShownPages
    {
        readonly Application _application;
        readonly HashSet<Page> _containers = new HashSet<Page>();
        Page _shown;

        public ShownPages(Application application)
        {
            _application = application;
            application.DescendantAdded += OnDescendantAdded;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnModalPushed;
            application.ModalPopped += OnModalPopped;
            Enable(application);
            ShowMainPage();
        }

        /// <summary>The page on screen: the top modal page, else the main page.</summary>
        public Page Top => _application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? _application.MainPage;

        public void Detach()
        {
            _application.DescendantAdded -= OnDescendantAdded;
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            _application.ModalPushed -= OnModalPushed;
            _application.ModalPopped -= OnModalPopped;
            foreach (var container in _containers)
            {
                container.PropertyChanging -= OnContainerChanging;
                container.PropertyChanged -= OnContainerChanged;
            }
        }

        void OnDescendantAdded(object sender, ElementEventArgs e) => Enable(e.Element);

        void Enable(Element element)
        {
            if (element is VisualElement visual)
                ((IVisualElementController)visual).IsPlatformEnabled = true;
            if (element is Page page && (page is IPageContainer<Page> || page is FlyoutPage) && _containers.Add(page))
            {
                page.PropertyChanging += OnContainerChanging;
                page.PropertyChanged += OnContainerChanged;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Enable(child);
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ShowMainPage();
        }

        void ShowMainPage()
        {
            var page = _application.MainPage;
            if (page == _shown)
                return;
            var previous = _shown;
            _shown = page;
            if (page != null)
                Enable(page);
            Disappear(previous);
            Appear(page);
        }

        /// <summary>A page coming on screen brings the page it shows (current page, detail page) with it.</summary>
        static void Appear(Page page)
        {
            if (page == null)
                return;
            page.SendAppearing();
            Appear(Child(page));
        }

        static void Disappear(Page page)
        {
            if (page == null)
                return;
            page.SendDisappearing();
            Disappear(Child(page));
        }

        static bool IsSwitch(PropertyChangingEventArgs e) => e.PropertyName is "CurrentPage" or "Detail";
        static bool IsSwitch(PropertyChangedEventArgs e) => e.PropertyName is "CurrentPage" or "Detail";

        void OnContainerChanging(object sender, PropertyChangingEventArgs e)
        {
            if (IsSwitch(e) && OnScreen((Page)sender))
                Disappear(Child((Page)sender));
        }

        void OnContainerChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsSwitch(e) && OnScreen((Page)sender))
                Appear(Child((Page)sender));
        }

        static Page Child(Page container) => container is FlyoutPage flyout ? flyout.Detail : (container as IPageContainer<Page>)?.CurrentPage;

        /// <summary>True when every container above the page shows it and the top of the chain is the page on screen.</summary>
        bool OnScreen(Page page)
        {
            while (page.Parent is Page parent)
            {
                if (parent is IPageContainer<Page> container && container.CurrentPage != page)
                    return false;
                if (parent is FlyoutPage flyout && flyout.Detail != page && !flyout.IsPresented)
                    return false;
                page = parent;
            }
            return page == Top;
        }

        void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            var stack = _application.MainPage.Navigation.ModalStack;
            var covered = stack.Count > 1 ? stack[stack.Count - 2] : _application.MainPage;
            Disappear(covered);
            Enable(e.Modal);
            Appear(e.Modal);
        }

        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            Disappear(e.Modal);
            Appear(Top);
        }
    }
}
