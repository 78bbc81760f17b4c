using System;
using System.Threading.Tasks;
using CombinedApp.Helpers;
using NLog;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// Base of every view model: title, busy indicator, the guide banner and the onboarding flow.
    /// The flow walks the screens of each Stage in order; App.CurrentStage/CurrentPage (also kept
    /// in Preferences) say where the user is, so a restart resumes on the same screen.
    /// </summary>
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        private string _title;
        private bool _isBusy;
        private string _busyIndicatorText;
        private Color _busyIndicatorColor;
        private bool _isEnabled = true;
        private string _currentOrganisationName;
        private string _currentSectorName;
        private Color _bannerColor;
        private bool _isBannerAnimating;
        private bool _isBannerVisible = true;
        private bool _isBannerShowing;

        /// <summary>
        /// Shared by all view models so the banner keeps its shown/hidden state between pages.
        /// </summary>
        public static bool IsBannerVisibleStatic { get; set; } = true;

        protected INavigationService NavigationService { get; private set; }

        protected Logger Logger { get; }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
            Logger = LogManager.GetLogger(GetType().Name);
            IsBannerShowing = IsBannerVisibleStatic;

            // The banner names the current guide until a page shows another package's content.
            if (App.UserProfile?.CurrentPackageId > 0 && App.UserProfile.CurrentGuide is { } guide)
            {
                CurrentOrganisationName = guide.AppSite?.OrganisationName;
                CurrentSectorName = guide.SectorName;
            }

            MessagingCenter.Subscribe<ViewModelBase, bool>(this, "ShowBanner", (sender, show) => IsBannerShowing = show);
            MessagingCenter.Subscribe<PrismApplicationBase, bool>(this, "ShowBanner", (sender, show) => IsBannerShowing = show);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public string BusyIndicatorText
        {
            get => _busyIndicatorText;
            set => SetProperty(ref _busyIndicatorText, value);
        }

        public Color BusyIndicatorColor
        {
            get => _busyIndicatorColor;
            set => SetProperty(ref _busyIndicatorColor, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public string CurrentOrganisationName
        {
            get => _currentOrganisationName;
            set => SetProperty(ref _currentOrganisationName, value);
        }

        public string CurrentSectorName
        {
            get => _currentSectorName;
            set => SetProperty(ref _currentSectorName, value);
        }

        public Color BannerColor
        {
            get => _bannerColor;
            set => SetProperty(ref _bannerColor, value);
        }

        public bool IsBannerAnimating
        {
            get => _isBannerAnimating;
            set => SetProperty(ref _isBannerAnimating, value);
        }

        public bool IsBannerVisible
        {
            get => _isBannerVisible;
            set => SetProperty(ref _isBannerVisible, value);
        }

        public bool IsBannerShowing
        {
            get => _isBannerShowing;
            set => SetProperty(ref _isBannerShowing, value);
        }

        /// <summary>
        /// The command parameter is the page name, navigated to relative to this page.
        /// </summary>
        public DelegateCommand<string> NavigateCommand => new DelegateCommand<string>(async page => await NavigationService.NavigateAsync(page));

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
            MessagingCenter.Unsubscribe<ViewModelBase, bool>(this, "ShowBanner");
            MessagingCenter.Unsubscribe<PrismApplicationBase, bool>(this, "ShowBanner");
        }

        /// <summary>
        /// Continue buttons of the onboarding screens.
        /// </summary>
        public async Task<INavigationResult> ExecuteNextButtonCommand()
        {
            return await NavigateToNextScreen(false);
        }

        /// <summary>
        /// Goes to the screen after App.CurrentStage/CurrentPage: the next one of the same stage, or
        /// the first of the next stage. The new position is stored once the navigation succeeds.
        /// </summary>
        public async Task<INavigationResult> NavigateToNextScreen(bool useModalNavigation)
        {
            int stage = App.CurrentStage;
            int page = App.CurrentPage + 1;
            if (page >= GetStageScreens(stage).Length)
            {
                stage++;
                page = 0;
            }

            Logger.Debug($"NavigateToNextScreen stage {stage} page {page}");
            var result = await NavigationService.NavigateAsync(GetScreenRoute(stage, page), null, useModalNavigation);
            if (result.Success)
            {
                App.CurrentStage = stage;
                App.CurrentPage = page;
                Preferences.Set("currentStage", stage);
                Preferences.Set("currentPage", page);
            }

            return result;
        }

        /// <summary>
        /// Page name of a stage/page pair; the main stage is the master-detail page with the guide's
        /// content tab, reached with an absolute route.
        /// </summary>
        public static string GetScreenRoute(int stage, int page)
        {
            if (stage >= (int)Stage.MainScreens)
            {
                return $"/{AppConfig.GetMasterDetailPage}/MainTabbedPage?selectedTab=ContentListPage";
            }

            // The Mex registration pages also store stage 1 with pages 1-6; this app lists only
            // RegistrationPage there, so a page past the stage's end resumes on its last screen.
            var screens = GetStageScreens(stage);
            return screens[Math.Min(page, screens.Length - 1)];
        }

        private static string[] GetStageScreens(int stage)
        {
            switch ((Stage)stage)
            {
                case Stage.LoginScreens:
                    return Enum.GetNames(typeof(LoginScreens));
                case Stage.RegistrationScreens:
                    return Enum.GetNames(typeof(RegistrationScreens));
                case Stage.OrganisationScreens:
                    return Enum.GetNames(typeof(OrganisationScreens));
                default:
                    return Enum.GetNames(typeof(MainScreens));
            }
        }
    }
}
