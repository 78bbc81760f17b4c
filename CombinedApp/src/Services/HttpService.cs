/*
 * Wraps the app's server calls behind IHttpService. Each call first checks that the device reports
 * internet access, then builds a fresh client from the factory with the current
 * ReadResponseAsString flag and calls it, some of them through the network service's retry helper.
 * When the device is offline, most methods return null, false or an empty response object instead
 * of throwing. An update check takes two steps, run under a one-slot semaphore so only one wrapper
 * run proceeds at a time: the server returns a download URL, then the JSON at that URL is fetched
 * and deserialized. RefreshActiveGuidesAsync puts fetched guides into App state and the active
 * site repository.
 */
using CombinedApp.ApiClient;
using CombinedApp.ApiClient.Polly;
using CombinedApp.DAL;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using NLog;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.Services
{
    public class HttpService : IHttpService, IDisposable
    {
        /// <summary>
        /// Reassigned by each API method right before its call rather than built once here, so
        /// every call picks up the ReadResponseAsString value current at that moment.
        /// </summary>
        private AppClient _appClient;
        private readonly RenreliaHttpClientFactory _clientFactory;
        private readonly INetworkService _networkService;
        public static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// True only when no network access at all is reported; limited or local-only access counts
        /// as having a network here.
        /// </summary>
        public static bool IsNoNetwork => Connectivity.NetworkAccess == NetworkAccess.None;
        /// <summary>
        /// True when WiFi is among the active connection profiles, even if other profiles such as
        /// cellular are active too.
        /// </summary>
        public static bool HasWifi => Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
        /// <summary>
        /// Only NetworkAccess.Internet passes; Local, ConstrainedInternet, Unknown and None all
        /// count as offline for every method below.
        /// </summary>
        private static bool ConnectivityIsValid => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Given to the client that each call makes, so a value set here holds for every later call.
        /// </summary>
        public bool ReadResponseAsString { get; set; }

        /// <summary>
        /// Only stores the injected services; no client is created until a method runs.
        /// </summary>
        public HttpService(INetworkService networkService, RenreliaHttpClientFactory clientFactory)
        {
            _networkService = networkService;
            _clientFactory = clientFactory;
        }

        /// <summary>
        /// Returns null when offline, which UpdateCheckWrapper treats as no updates. Failures left
        /// after the retries reach the caller.
        /// </summary>
        public async Task<AppUpdateResponse> UpdateCheckOnlyAsync(string shortcode, int guideId, int? oldPackageId)
        {
            if (ConnectivityIsValid)
            {
                // A missing old package id is sent as 0, and the event limit is looked up per
                // shortcode.
                var updateRequest = new UpdateRequestModel
                {
                    GuideId = guideId,
                    PackageId = oldPackageId ?? 0,
                    MaxEvents = App.MaxEvents.GetShortcodeMaxEvents(shortcode),
                    SyncId = null,
                    UniqueId = null
                };
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                // The full request body is serialized into the debug log before each check.
                Logger.Debug("Sending:" + JsonConvert.SerializeObject( updateRequest));
                // Retry count comes from _networkService; the delay is a fixed 1 second whatever
                // attempt index i is.
                return await _networkService.WaitAndRetry(async () => await _appClient.UpdateCheckAsync(updateRequest),
                    i => TimeSpan.FromSeconds(1));
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when offline, when the check yields nothing, or after a handled
        /// network or API error. Any other exception is logged and rethrown as
        /// HttpServiceException.
        /// </summary>
        public async Task<ICollection<UpdateResponse>> UpdateCheckWrapper(string shortcode, int guideId, int? oldPackageId)
        {
            ICollection<UpdateResponse> updateResponses = new List<UpdateResponse>();
            Logger.Info("Start Updatecheck wrapper");
            try
            {
                // The wait sits inside try so the finally block always pairs it with a Release.
                await _semaphore.WaitAsync();
                var appUpdateResponse = await UpdateCheckOnlyAsync(shortcode, guideId, oldPackageId);
                if (appUpdateResponse != null)
                {
                    // The update body is not in the check response; it is downloaded from the URL
                    // the server returned.
                    updateResponses = await DownloadUpdateResponseFromUrl(appUpdateResponse.ResponseDownloadUrl);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e.InnerException is HttpRequestException)
            {
                // Also a network failure while the update body downloads, which arrives wrapped.
                Logger.Error(e, $"HttpRequestException, GuideId={guideId}, PackageId={oldPackageId ?? 0}, MaxEvents={App.MaxEvents}");
                // The toast is raised on the main thread because this method may be awaited off
                // the UI thread.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendError(AppResources.ErrorCouldntVerify);
                });
            }
            catch (ApiException e)
            {
                Logger.Error(e, $"GuideId={guideId}, PackageId={oldPackageId ?? 0}, MaxEvents={App.MaxEvents}");
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendError(AppResources.ErrorCouldntVerify);
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
                throw new HttpServiceException("UpdateCheckWrapper Exception", ex);
            }
            finally
            {
                _semaphore.Release();
                Logger.Info("End Updatecheck wrapper");
            }

            // Still the initial empty list if the check returned null or an error was handled
            // above.
            return updateResponses;
        }

        /// <summary>
        /// A null or empty download, as when offline, gives an empty list rather than null.
        /// </summary>
        public async Task<ICollection<UpdateResponse>> DownloadUpdateResponseFromUrl(string url)
        {
            var updateResponses = new List<UpdateResponse>();
            var data = await DownloadJsonFromUrl(url);
            if (!string.IsNullOrEmpty(data))
            {
                updateResponses =JsonConvert.DeserializeObject<List<UpdateResponse>>(data);
            }
            
            return updateResponses;
        }
        
        /// <summary>
        /// Returns null when offline. Download failures reach the caller as HttpServiceException
        /// from the internal method.
        /// </summary>
        public async Task<string> DownloadJsonFromUrl(string jsonUrl)
        {
            if (ConnectivityIsValid)
            {
                Logger.Debug($"DownloadJsonFromUrl {jsonUrl} called");
                return await DownloadJsonFromUrlInternal(jsonUrl);
            }
            else
            {
                Logger.Warn($"DownloadJsonFromUrl {jsonUrl} failed");
            }

            return null;
        }

        /// <summary>
        /// The client from "using var" stays alive until the awaited download finishes, because its
        /// scope is the whole method. Task.Run moves the retry loop onto the thread pool. Any
        /// failure left after retrying is reported to App Center Crashes with the URL, logged, and
        /// rethrown wrapped. That wrapping is why UpdateCheckWrapper also inspects InnerException.
        /// </summary>
        private async Task<string> DownloadJsonFromUrlInternal(string jsonUrl)
        {
            try
            {
                using var http = _clientFactory.CreateRenreliaClient();
                return await Task.Run(async () =>
                    await _networkService.WaitAndRetry(async () => await http.GetStringAsync(jsonUrl),
                        i => TimeSpan.FromSeconds(1)));
            }
            catch (Exception e)
            {
                var data = new Dictionary<string, string>
                {
                    {"downloadUrl", jsonUrl}
                };
                Crashes.TrackError(e, data);
                Logger.Error(e, $"Failed on URL:{jsonUrl}");
                throw new HttpServiceException("Error from DownloadingJsonFromInternal", e);
            }
        }

        /// <summary>
        /// No connectivity check here. sourceUrl must be an absolute URI or the Uri constructor
        /// throws, and download errors propagate to the caller.
        /// </summary>
        public async Task DownloadFileAsync(string sourceUrl, string filename)
        {
            using var http = _clientFactory.CreateRenreliaClient();
            var downloadUri = new Uri(sourceUrl);
            
            await HttpClientUtils.DownloadFileTaskAsync(http, downloadUri, filename);
        }

        public async Task<bool> DownloadFileToLocalFolderAsync(string sourceUrl, string outputDirectory)
        {
            var fileError = false;

            using var http = _clientFactory.CreateRenreliaClient();
            // Built outside the try, so a malformed URL throws instead of returning true.
            var downloadUri = new Uri(sourceUrl);
            var leftPart = downloadUri.GetLeftPart(UriPartial.Path);

            var extension = Path.GetExtension(leftPart);
            var fileName = Path.GetFileName(leftPart);
            try
            {
                var fileBytes = await http.GetByteArrayAsync(downloadUri);

                File.WriteAllBytes(Path.Combine(outputDirectory, fileName), fileBytes);
            }
            catch (Exception)
            {
                // Every download or write error is reduced to this flag; the exception itself is
                // not logged.
                fileError = true;
            }

            return fileError;
        }


        /// <summary>
        /// Fetches only when no publisher sites are loaded yet and internet is available; otherwise
        /// returns false. Returns true after any fetch, even one that came back empty.
        /// </summary>
        public async Task<bool> RefreshActiveGuidesAsync()
        {
            Logger.Info("RefreshActiveGuides Called");
            if (!App.ActiveGuides.PublisherSites.Any() && Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var activeGuides = await ActiveGuidesAsync();
                // Sites are sorted by organisation name before they are stored.
                activeGuides.PublisherSites = activeGuides.PublisherSites.OrderBy(ps => ps.OrganisationName).ToList();
                // An empty fetch leaves App.ActiveGuides and the repository untouched.
                if (activeGuides.PublisherSites.Count > 0)
                {
                    App.ActiveGuides = activeGuides;
                    // The repository comes from its own container scope, disposed once UpdateRange
                    // completes.
                    using (var scope = ContainerLocator.Container.CreateScope())
                    {
                        var activeSiteRepository = scope.Resolve<IActiveSiteRepository>();
                        // Each guide brings its own copy of its site; the context tracks one per key.
                        var appSites = new Dictionary<int, AppSiteModel>();
                        // The first AppSite seen for an Id is kept and later guides are pointed at
                        // it. If guides A and B both carry a separate site object with Id 7, B
                        // ends up holding A's object.
                        foreach (var guide in activeGuides.PublisherSites.SelectMany(ps => ps.Guides).Where(g => g.AppSite != null))
                            guide.AppSite = appSites.TryGetValue(guide.AppSite.Id, out var site) ? site : appSites[guide.AppSite.Id] = guide.AppSite;
                        activeSiteRepository.UpdateRange(activeGuides.PublisherSites);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// When offline, returns a response with an empty PublisherSites list instead of null, so
        /// callers can read the list directly.
        /// </summary>
        public async Task<ActiveGuidesResponse> ActiveGuidesAsync()
        {
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _networkService.WaitAndRetry(async () => await _appClient.ActiveGuidesAsync(),
                    i => TimeSpan.FromSeconds(1));
            }
            Logger.Warn("ActiveGuidesAsync failed or no connectivity");
            return new ActiveGuidesResponse
            {
                PublisherSites = new List<ActiveSiteModel>()
            };
        }

        /// <summary>
        /// Not retried. False covers both offline and a false answer from the server.
        /// </summary>
        public async Task<bool> CheckPinAsync(CheckSecureGuideModel model)
        {
            Logger.Info("CheckPinAsync Called");
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _appClient.CheckPinAsync(model);
            }

            Logger.Info("CheckPinAsync Failed or no connectivity");
            return false;
        }

        /// <summary>
        /// Same as the overload above, but passes the token to the client and writes no log
        /// entries.
        /// </summary>
        public async Task<bool> CheckPinAsync(CheckSecureGuideModel model, System.Threading.CancellationToken cancellationToken)
        {
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _appClient.CheckPinAsync(model, cancellationToken);
            }
            return false;
        }

        /// <summary>
        /// The sequence is materialized with ToList before sending; offline gives an empty
        /// MigrationResponses list.
        /// </summary>
        public async Task<CmsMigrationResponse> CmsMigrationAsync(IEnumerable<CmsMigrationRequestModel> migrations)
        {
            Logger.Info("CmsMigrationAsync Called");
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _appClient.CmsMigrationAsync(migrations.ToList());
            }
            Logger.Info("CmsMigrationAsync Failed or no connectivity");
            return new CmsMigrationResponse
            {
                MigrationResponses = new List<CmsMigration>()
            };
        }

        /// <summary>
        /// Returns null for a 404, offline, or any other ApiException; only the last also shows a
        /// toast. Other exceptions propagate unchanged. The master key is written to the info log.
        /// </summary>
        public async Task<AppGuidesModel> GetGuidesBySiteMasterKeyAsync(string masterkey)
        {
            Logger.Info($"GetGuidesBySiteMasterKeyAsync Called '{masterkey}'");
            if (ConnectivityIsValid)
            {
                try
                {
                    _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                    return await _appClient.GetGuidesBySiteMasterKeyAsync(masterkey);
                }
                catch (ApiException e)
                {
                    if (e.StatusCode == 404)
                    {
                        Logger.Warn($"masterkey={masterkey} resulted in 404 response");
                        return null;
                    }
                    
                    Logger.Error(e, $"masterkey={masterkey}");
                    // After this toast, control falls through to the shared "Failed or no
                    // connectivity" log and the null return.
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        ToastHelper.SendError("Couldn't retrieve any guides");
                    });
                    
                }
                catch (Exception)
                {
                    throw;
                }
            }
            Logger.Info("GetGuidesBySiteMasterKeyAsync Failed or no connectivity");
            return null;
        }

        /// <summary>
        /// Offline gives an empty query and no sites.
        /// </summary>
        public async Task<SearchSitesResponse> NearSitesAsync(DistanceQueryRequestModel request)
        {
            Logger.Info("NearSitesAsync Called");
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _appClient.NearSitesAsync(request);
            }
            Logger.Info("NearSitesAsync Failed or no connectivity");
            return new SearchSitesResponse
            {
                Query = string.Empty,
                Sites = new List<AppSiteModel>()
            };
        }

        /// <summary>
        /// Retried like the update check; offline gives null.
        /// </summary>
        public async Task<ResetResponse> ResetAsync()
        {
            Logger.Info("ResetAsync Called");
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _networkService.WaitAndRetry(async () => await _appClient.ResetAsync(),
                    i => TimeSpan.FromSeconds(1));
            }
            Logger.Info("ResetAsync Failed or no connectivity");
            return null;
        }

        /// <summary>
        /// Every exception is logged and swallowed, so null means either offline or a failed call.
        /// </summary>
        public async Task<FileResponse> SaveProfileAsync(ProfileModel model)
        {
            Logger.Info("SaveProfileAsync Called");
            try
            {
                if (ConnectivityIsValid)
                {
                    _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                    return await _appClient.SaveProfileAsync(model);
                }
                Logger.Info("SaveProfileAsync Failed or no connectivity");
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Offline echoes the query back with an empty site list, so callers can still show what
        /// was searched.
        /// </summary>
        public async Task<SearchSitesResponse> SearchSitesAsync(string query)
        {
            Logger.Info("SearchSitesAsync Called");
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _appClient.SearchSitesAsync(query);
            }
            Logger.Info("SearchSitesAsync Failed or no connectivity");
            return new SearchSitesResponse
            {
                Query = query, 
                Sites = new List<AppSiteModel>()
            };
        }

        /// <summary>
        /// Offline gives an empty list rather than null.
        /// </summary>
        public async Task<ICollection<ActiveMasterSiteModel>> GetSitesByRegionAndLevelOfCareAsync(string masterKey, int region,
            int levelOfCare)
        {
            Logger.Info("GetSitesByRegionAndLevelOfCareAsync Called");
            if (ConnectivityIsValid)
            {
                _appClient = _clientFactory.CreateRenreliaAppClient(ReadResponseAsString);
                return await _appClient.GetSitesByRegionAndLevelOfCareAsync(masterKey, region, levelOfCare);
            }
            Logger.Info("GetSitesByRegionAndLevelOfCareAsync Failed or no connectivity");
            return new List<ActiveMasterSiteModel>();
        }

        /// <summary>
        /// Starts with and allows at most one slot, so a second UpdateCheckWrapper run waits until
        /// the first releases it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only the semaphore is disposed; clients are created and owned per call.
        /// </summary>
        public void Dispose() => _semaphore.Dispose();
    }
}
