/*
 * Routes a selected package tree node to a Prism page based on its level, medical-device flag and
 * PIN state. NavigateToNode passes the node as "parentItem" to the list and web view pages. For a
 * medical device whose organisation PIN check returns false, it instead looks up the node's
 * package in a scoped repository and opens the PIN page. Each navigation runs through
 * Device.InvokeOnMainThreadAsync so page changes happen on the UI thread.
 */
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using CombinedApp;
using CombinedApp.Interfaces;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Prism.Services;
using CombinedApp.Models;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using Prism.Ioc;

namespace CombinedApp.Services
{
    public class ContentLoaderService : IContentLoaderService
    {
        private readonly INavigationService _navigationService;
        private readonly IPinService _pinService;
        private readonly IPageDialogService _dialogService;

        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public ContentLoaderService(INavigationService navigationService, IPageDialogService dialogService, IPinService pinService)
        {
            this._navigationService = navigationService;
            _dialogService = dialogService;
            _pinService = pinService;
        }

        public async Task NavigateToNode(PackageRow node)
        {
            // A null node returns at once without navigating or logging.
            if (node == null)
            {
                return;
            }

            var navigationParams = new NavigationParameters{
                { "parentItem", node }
            };

            // levels are used to determine the navigation path
            // <50 navigate to another listPage
            // medical devices without a valid pin navigate to the MedicalDevicePinPage
            // otherwise, navigate to a contentWebViewPage

            if (node.Level < 50)
            {
                INavigationResult clpResult = null;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // A non-empty ContentHtml picks the ContentListPageWithContent route, while a
                    // null or empty one falls back to the plain ContentListPage.
                    if (!string.IsNullOrEmpty(node.ContentHtml))
                    {
                        clpResult = await _navigationService.NavigateAsync("ContentListPageWithContent", navigationParams);
                    }
                    else
                    {
                        clpResult = await _navigationService.NavigateAsync("ContentListPage", navigationParams);
                    }
                    // A failed list navigation is only logged, so the caller's await still
                    // completes normally.
                    if (!clpResult.Success)
                    {
                        Logger.Error(clpResult.Exception, "Nav Error ContentListPage -> ContentListPage : ");
                    }
                });
            }

            else if (node.IsMedicalDevice && !_pinService.CheckMedicalDevicePin(node.OrganisationShortCode))
            {
                PackageModel nodeGuide;
                // The repository comes from a new container scope that is disposed right after the
                // lookup, so it lives only for this query.
                using (var sc = ContainerLocator.Container.CreateScope())
                    nodeGuide = await sc.Resolve<IPackageRepository>().FindAsync(p => p.PackageId == node.PackageId);
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // The PIN page gets the PIN and short code of the picked node's own
                    // organisation, which may not be the current guide's.
                    var navigationP = new NavigationParameters{
                { "mdPin", nodeGuide.AppSite.MedicalDevicePin },
                { "shortCode", node.OrganisationShortCode }
            };
                    // This call does not get the "parentItem" parameter, and its navigation result
                    // is not checked.
                    await _navigationService.NavigateAsync("MedicalDevicePinPage", navigationP);
                });
            }

            else
            {

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Level 50 and above, other than medical devices that fail the PIN check, ends
                    // here, and the result is logged at debug level whether it succeeded or not.
                    var result = await _navigationService.NavigateAsync("ContentWebViewPage", navigationParams);
                    Logger.Debug("Result : " + result);
                });
            }
        }
    }
}
