using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.ViewModels;
using NLog;
using Prism.Ioc;
using Prism.Navigation;

namespace CombinedApp.Services
{
    /// <summary>
    /// Brings the device in line with the profile after sign-in, and picks the page the app opens
    /// on: the current guide, or the onboarding screen stored in Preferences.
    /// </summary>
    public class StartupPageService : IStartupPageService
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly INavigationService _navigationService;
        private readonly IHttpService _http;
        private readonly IGuideUpdateService _guideUpdateService;

        public StartupPageService(INavigationService navigationService, IHttpService http, IGuideUpdateService guideUpdateService)
        {
            _navigationService = navigationService;
            _http = http;
            _guideUpdateService = guideUpdateService;
        }

        /// <summary>
        /// Downloads the profile's guides (DownloadedGuideIds, true = active) that this device
        /// does not hold yet.
        /// </summary>
        public async Task SyncGuidesFromProfile()
        {
            var activeGuideIds = App.UserProfile.DownloadedGuideIds.Where(g => g.Value).Select(g => g.Key).ToList();
            foreach (var guideId in App.UserProfile.DownloadedGuideIds.Keys.ToList())
            {
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    if ((await sc.Resolve<IPackageRepository>().FindAllAsync(p => p.GuideId == guideId && p.IsDownloaded)).Any())
                        continue;
                }

                Logger.Info($"Sync guide {guideId} from profile");
                var updates = await _http.UpdateCheckWrapper(null, guideId, 0);
                await _guideUpdateService.ProcessGuideUpdateResponse(updates, true, activeGuideIds);
            }
        }

        /// <summary>
        /// Makes the profile's current guide current on this device, downloading it first when it
        /// is missing. A guide that cannot be had is cleared from the profile.
        /// </summary>
        public async Task ActivateCurrentGuide()
        {
            var guideId = App.UserProfile.CurrentGuideId;
            int packageId;
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                packageId = (await sc.Resolve<IPackageRepository>().FindAllAsync(p => p.GuideId == guideId && p.IsDownloaded)).FirstOrDefault()?.PackageId ?? 0;
            }

            if (packageId == 0)
            {
                var updates = await _http.UpdateCheckWrapper(App.UserProfile.CurrentShortCode, guideId, 0);
                await _guideUpdateService.ProcessGuideUpdateResponse(updates, true, new List<int> { guideId });
                packageId = updates.FirstOrDefault(u => u.GuideId == guideId)?.PackageId ?? 0;
            }

            if (!await _guideUpdateService.SetPackageAsCurrentGuide(packageId, guideId))
            {
                Logger.Info($"Current guide {guideId} is not available");
                App.UserProfile.CurrentGuideId = 0;
                App.UserProfile.CurrentPackageId = 0;
            }
        }

        /// <summary>
        /// Opens the current guide when one is on the device; otherwise the screen stored as
        /// currentStage/currentPage (the first start is stage 0, page 0: the walkthrough).
        /// </summary>
        public async Task NavigateToCorrectGuidePage()
        {
            string route;
            if (App.UserProfile.CurrentGuideId != 0 && App.UserProfile.CurrentGuide != null)
                route = ViewModelBase.GetScreenRoute((int)Stage.MainScreens, 0);
            else if (App.CurrentStage >= (int)Stage.MainScreens)
                route = "/NavigationPage/SelectPackagePage";
            else
                route = $"/NavigationPage/{ViewModelBase.GetScreenRoute(App.CurrentStage, App.CurrentPage)}";

            Logger.Info($"Start page {route}");
            var result = await _navigationService.NavigateAsync(route);
            if (!result.Success)
            {
                Logger.Error(result.Exception, $"Nav error - {route}");
            }
        }
    }
}
