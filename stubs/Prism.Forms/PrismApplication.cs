// Stand-in for Prism.Forms (written from the app's callers): the application base, platform initializer and page dialogs.
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        public new static PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        /// <summary>Registers the built-ins, then the platform's and the app's types, builds the container and calls OnInitialized.</summary>
        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            var container = new PrismContainer();
            ContainerLocator.SetContainer(container);
            container.RegisterForNavigation<NavigationPage>();
            container.RegisterForNavigation<TabbedPage>();
            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            container.Build();
            Container = container;
            NavigationService = new PageNavigationService(null);
            OnInitialized();
        }

        /// <summary>Navigates from the page showing; the first navigation sets MainPage.</summary>
        protected INavigationService NavigationService { get; }

        protected IContainerProvider Container { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null) : base(initializer)
        {
        }
    }
}

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    /// <summary>Alerts through Page.DisplayAlert on its page, or on MainPage when it has none.</summary>
    class PageDialogService : IPageDialogService
    {
        readonly Page _page;

        public PageDialogService(Page page) => _page = page;

        public Task DisplayAlertAsync(string title, string message, string cancelButton) => DisplayAlertAsync(title, message, null, cancelButton);

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            var page = _page?.Parent != null ? _page : Application.Current.MainPage;
            if (page.IsPlatformEnabled) return page.DisplayAlert(title, message, acceptButton, cancelButton);
            // Page.DisplayAlert holds the request until a renderer enables the page; send it now, as it would then.
            var args = new AlertArguments(title, message, acceptButton, cancelButton);
            MessagingCenter.Send(page, Page.AlertSignalName, args);
            return args.Result.Task;
        }
    }
}

// Namespaces the app imports without using a member of them.
namespace Prism.Services.Dialogs { internal static class Placeholder { } }
namespace Prism.Events { internal static class Placeholder { } }
namespace Prism.Logging { internal static class Placeholder { } }
namespace Prism.Common { internal static class Placeholder { } }
