using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using Newtonsoft.Json;
using NLog;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.Services
{
    /// <summary>
    /// Stores downloaded guide packages and makes one of them the current guide.
    /// </summary>
    public class GuideUpdateService : IGuideUpdateService
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly INavigationService _navigationService;
        private readonly IEventProcessor _eventProcessor;
        private readonly IHorizonSnsService _snsService;
        private readonly IRecordMetric _recorder;

        public GuideUpdateService(INavigationService navigationService, IEventProcessor eventProcessor, IHorizonSnsService snsService, IRecordMetric recorder)
        {
            _navigationService = navigationService;
            _eventProcessor = eventProcessor;
            _snsService = snsService;
            _recorder = recorder;
        }

        /// <summary>
        /// Stores each package with its site and rows, replacing any older package of the same
        /// guide, and marks it downloaded; it keeps its active state, made active if activeGuideIds lists its
        /// guide. The package's file events go to FileDownloadService, its other events to the
        /// event processor. Outside the login sync, a new package of the current guide becomes
        /// current (the download manager's update check then announces it with "guideUpdated").
        /// </summary>
        public async Task<bool> ProcessGuideUpdateResponse(ICollection<UpdateResponse> updateResponse, bool isLoginSync = false, ICollection<int>? activeGuideIds = null)
        {
            if (updateResponse == null || !updateResponse.Any())
                return false;

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var packageRepository = sc.Resolve<IPackageRepository>();
                var packageRowRepository = sc.Resolve<IPackageRowRepository>();
                var appSiteRepository = sc.Resolve<IAppSiteRepository>();
                var fileDownloadService = sc.Resolve<FileDownloadService>();
                // The guides of one answer carry the same core and organisation events; each is processed once.
                var processedEvents = new HashSet<int>();

                foreach (var guide in updateResponse)
                {
                    Logger.Info($"Store guide {guide.GuideId} package {guide.PackageId}");
                    var site = guide.AppSite == null ? null : await appSiteRepository.AddOrUpdateAsync(guide.AppSite, guide.AppSite.Id);

                    // Row ids are unique across packages, so the old rows go before the new ones
                    // are added.
                    var oldPackages = await packageRepository.FindAllAsync(p => p.GuideId == guide.GuideId);
                    foreach (var old in oldPackages)
                    {
                        await packageRowRepository.DeleteRangeAsync(await packageRowRepository.FindAllAsync(r => r.PackageId == old.PackageId));
                        if (old.PackageId != guide.PackageId)
                            await packageRepository.DeleteAsync(old);
                    }

                    var previous = oldPackages.FirstOrDefault();
                    var package = oldPackages.FirstOrDefault(p => p.PackageId == guide.PackageId)
                                  ?? new PackageModel { PackageId = guide.PackageId, IsUnlocked = previous?.IsUnlocked ?? false, IsDisclaimerAccepted = previous?.IsDisclaimerAccepted ?? false };
                    package.GuideId = guide.GuideId;
                    package.OrganisationShortCode = guide.ShortCode;
                    package.SectorName = guide.SectorName;
                    package.Disclaimer = guide.Disclaimer;
                    package.Version = guide.Version;
                    package.LastPublished = guide.LastPublished;
                    package.IsSecureGuide = guide.IsSecureGuide;
                    package.AppNameEnum = guide.AppNameEnum;
                    package.Calculators = guide.Calculators;
                    package.HasDrugList = guide.HasDrugList;
                    package.HasCalculators = guide.HasCalculators;
                    package.AppSite = site;
                    package.IsDownloaded = true;
                    package.IsActive = package.IsActive || previous?.IsActive == true || activeGuideIds?.Contains(guide.GuideId) == true;
                    if (oldPackages.Contains(package))
                        await packageRepository.SaveAsync();
                    else
                        await packageRepository.AddAsync(package);

                    await packageRowRepository.AddRangeAsync(guide.ToPackageRow(guide.PackageId, guide.GuideId, guide.ShortCode));
                    App.UserProfile.DownloadedGuideIds[guide.GuideId] = package.IsActive;

                    await fileDownloadService.ProcessGuideFiles(guide);
                    foreach (var message in guide.NewEvents.Where(e => e.MessageType != "MF" && e.MessageType != "CF" && e.MessageType != "GU").OrderBy(e => e.Id))
                    {
                        if (processedEvents.Add(message.Id))
                            await _eventProcessor.ProcessEventMessage(message);
                    }

                    // The login sync sets the current guide itself (ActivateCurrentGuide).
                    if (!isLoginSync && App.UserProfile.CurrentGuideId == guide.GuideId && App.UserProfile.CurrentPackageId != guide.PackageId)
                    {
                        await SetPackageAsCurrentGuide(guide.PackageId, guide.GuideId);
                    }
                }
            }

            Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));
            return true;
        }

        /// <summary>
        /// A secure guide is unlocked by a PIN the profile already holds for it (one entered on
        /// another device) once the server accepts it; otherwise SecureGuidePage asks for the PIN
        /// and the guide is not opened here (false). A disclaimer not yet accepted is shown
        /// (PolicyWebView); the guide opens (true) only when the user accepts it.
        /// </summary>
        public async Task<bool> CheckGuideForSecurePinAndDisclaimer(int packageId)
        {
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var packageRepository = sc.Resolve<IPackageRepository>();
                var package = await packageRepository.GetAsync(packageId);
                if (package == null)
                    return false;

                if (package.IsSecureGuide && !package.IsUnlocked && App.UserProfile.SecureGuidePins.TryGetValue(package.GuideId, out var pin))
                    package.IsUnlocked = await sc.Resolve<IHttpService>().CheckPinAsync(new CheckSecureGuideModel { PackageId = package.PackageId, SiteId = package.AppSite?.Id ?? 0, PinCode = pin });
                if (package.IsSecureGuide && !package.IsUnlocked)
                {
                    await Device.InvokeOnMainThreadAsync(() => _navigationService.NavigateAsync("SecureGuidePage",
                        new NavigationParameters { { "packageId", package.PackageId }, { "siteId", package.AppSite?.Id ?? 0 } }));
                    return false;
                }
                if (!package.IsDisclaimerAccepted && !string.IsNullOrEmpty(package.Disclaimer))
                {
                    // The page answers when it closes: accepted, or declined (also by going back).
                    var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    await Device.InvokeOnMainThreadAsync(() => _navigationService.NavigateAsync("PolicyWebView",
                        new NavigationParameters { { "title", package.SectorName }, { "disclaimer", package.Disclaimer }, { "answer", answer } }));
                    if (!await answer.Task)
                        return false;
                    package.IsDisclaimerAccepted = true;
                }
                await packageRepository.SaveAsync();
                return true;
            }
        }

        /// <summary>
        /// Records the package as the current guide in the database and the profile, and joins its
        /// organisation's push topic (leaving the previous organisation's).
        /// </summary>
        public async Task<bool> SetPackageAsCurrentGuide(int packageId, int guideId)
        {
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var packageRepository = sc.Resolve<IPackageRepository>();
                var package = await packageRepository.GetAsync(packageId);
                if (package == null)
                    return false;

                foreach (var current in await packageRepository.FindAllAsync(p => p.IsCurrentGuide))
                {
                    current.IsCurrentGuide = false;
                }
                package.IsCurrentGuide = true;
                package.IsActive = true;
                await packageRepository.SaveAsync();

                var previousShortCode = App.UserProfile.CurrentShortCode;
                App.UserProfile.CurrentGuideId = guideId;
                App.UserProfile.CurrentPackageId = packageId;
                App.UserProfile.CurrentShortCode = package.OrganisationShortCode;
                App.UserProfile.CurrentGuideSite = package.AppSite;
                App.UserProfile.CurrentGuideSiteMasterKey = package.AppSite?.MasterKey;
                App.UserProfile.DownloadedGuideIds[guideId] = true;
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(App.UserProfile));

                // A guide of another organisation leaves the previous organisation's topic.
                _ = Task.Run(async () =>
                {
                    if (previousShortCode != null && previousShortCode != package.OrganisationShortCode)
                        await _snsService.UnsubscribeFromMoTopic(previousShortCode);
                    await _snsService.SubscribeToMoTopic(package.OrganisationShortCode);
                });
                return true;
            }
        }

        /// <summary>
        /// Makes the package current and opens it on the guide's content tab.
        /// </summary>
        public async Task LoadPackage(int guideId, int packageId)
        {
            if (!await SetPackageAsCurrentGuide(packageId, guideId))
            {
                Logger.Error($"Package {packageId} of guide {guideId} is not stored");
                return;
            }

            await _recorder.RecordMetric(MetricType.OpenGuide, guideId.ToString());
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var result = await _navigationService.NavigateAsync($"/{AppConfig.GetMasterDetailPage}/MainTabbedPage?selectedTab=ContentListPage");
                if (!result.Success)
                {
                    Logger.Error(result.Exception, "Nav error - LoadPackage");
                }
            });
        }
    }
}
