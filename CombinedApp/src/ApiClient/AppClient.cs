/*
 * Wraps each app endpoint as an async method that sends one HTTP request through the shared
 * base-class helpers and returns the typed result. Nearly every operation comes as a pair: an
 * overload without a token forwards CancellationToken.None to the overload that does the work, so
 * each request is built in one place per endpoint. GET operations send a null body and carry their
 * arguments in the query string, each value passed through Query before concatenation. POST
 * operations send their model as the body. The class keeps no state of its own beyond what the
 * constructor hands to the base.
 */
namespace CombinedApp.ApiClient
{
    using System = global::System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;


    /// <summary>
    /// The app API: each operation is {BaseUrl}api/App/{Operation}.
    /// </summary>
    public class AppClient : ApiClientBase, IAppClient
    {
        /// <summary>
        /// Forwards configuration and the HttpClient to the base class, which holds everything the
        /// send helpers use; no setup happens here.
        /// </summary>
        public AppClient(ApiClientConfig configuration, HttpClient httpClient) : base(configuration, httpClient)
        {
        }

        public Task<ActiveGuidesResponse> ActiveGuidesAsync() => ActiveGuidesAsync(CancellationToken.None);

        /// <summary>
        /// GET with a null body; this token overload is the one to call when the request must be
        /// cancellable.
        /// </summary>
        public Task<ActiveGuidesResponse> ActiveGuidesAsync(CancellationToken cancellationToken)
            => SendAsync<ActiveGuidesResponse>(HttpMethod.Get, "api/App/ActiveGuides", null, cancellationToken);

        public Task<ActiveSitesResponse> ActiveSitesAsync() => ActiveSitesAsync(CancellationToken.None);

        public Task<ActiveSitesResponse> ActiveSitesAsync(CancellationToken cancellationToken)
            => SendAsync<ActiveSitesResponse>(HttpMethod.Get, "api/App/ActiveSites", null, cancellationToken);

        public Task<bool> CheckPinAsync(CheckSecureGuideModel model) => CheckPinAsync(model, CancellationToken.None);

        /// <summary>
        /// The model travels as the POST body, and the reply is read as a bare bool.
        /// </summary>
        public Task<bool> CheckPinAsync(CheckSecureGuideModel model, CancellationToken cancellationToken)
            => SendAsync<bool>(HttpMethod.Post, "api/App/CheckPin", model, cancellationToken);

        public Task<CmsMigrationResponse> CmsMigrationAsync(IEnumerable<CmsMigrationRequestModel> migrations) => CmsMigrationAsync(migrations, CancellationToken.None);

        /// <summary>
        /// The whole sequence of migrations goes as one POST body, so every item shares a single
        /// request and a single response.
        /// </summary>
        public Task<CmsMigrationResponse> CmsMigrationAsync(IEnumerable<CmsMigrationRequestModel> migrations, CancellationToken cancellationToken)
            => SendAsync<CmsMigrationResponse>(HttpMethod.Post, "api/App/CmsMigration", migrations, cancellationToken);

        public Task<UpdateResponse> DummyUpdateCheckAsync() => DummyUpdateCheckAsync(CancellationToken.None);

        public Task<UpdateResponse> DummyUpdateCheckAsync(CancellationToken cancellationToken)
            => SendAsync<UpdateResponse>(HttpMethod.Get, "api/App/DummyUpdateCheck", null, cancellationToken);

        public Task<SearchSitesResponse> FullSiteQueryAsync(FullSiteQueryRequestModel request) => FullSiteQueryAsync(request, CancellationToken.None);

        public Task<SearchSitesResponse> FullSiteQueryAsync(FullSiteQueryRequestModel request, CancellationToken cancellationToken)
            => SendAsync<SearchSitesResponse>(HttpMethod.Post, "api/App/FullSiteQuery", request, cancellationToken);

        public Task<AppGuidesModel> GetGuidesBySiteMasterKeyAsync(string masterkey) => GetGuidesBySiteMasterKeyAsync(masterkey, CancellationToken.None);

        /// <summary>
        /// The master key goes in the query string after Query; for masterkey "abc" the path
        /// becomes "api/App/GetGuidesBySiteMasterKey?masterkey=" followed by Query("abc").
        /// </summary>
        public Task<AppGuidesModel> GetGuidesBySiteMasterKeyAsync(string masterkey, CancellationToken cancellationToken)
            => SendAsync<AppGuidesModel>(HttpMethod.Get, "api/App/GetGuidesBySiteMasterKey?masterkey=" + Query(masterkey), null, cancellationToken);

        public Task<ICollection<MoModel>> ListOfCentresAsync() => ListOfCentresAsync(CancellationToken.None);

        /// <summary>
        /// The response is read directly as a collection of MoModel rather than as a wrapper type.
        /// </summary>
        public Task<ICollection<MoModel>> ListOfCentresAsync(CancellationToken cancellationToken)
            => SendAsync<ICollection<MoModel>>(HttpMethod.Get, "api/App/ListOfCentres", null, cancellationToken);

        public Task<SearchSitesResponse> NearSitesAsync(DistanceQueryRequestModel request) => NearSitesAsync(request, CancellationToken.None);

        /// <summary>
        /// NearSites and FullSiteQuery both return SearchSitesResponse but post different request
        /// models.
        /// </summary>
        public Task<SearchSitesResponse> NearSitesAsync(DistanceQueryRequestModel request, CancellationToken cancellationToken)
            => SendAsync<SearchSitesResponse>(HttpMethod.Post, "api/App/NearSites", request, cancellationToken);

        public Task<ResetResponse> ResetAsync() => ResetAsync(CancellationToken.None);

        /// <summary>
        /// Reset is a GET with no arguments and no body.
        /// </summary>
        public Task<ResetResponse> ResetAsync(CancellationToken cancellationToken)
            => SendAsync<ResetResponse>(HttpMethod.Get, "api/App/Reset", null, cancellationToken);

        public Task<FileResponse> SaveProfileAsync(ProfileModel model) => SaveProfileAsync(model, CancellationToken.None);

        /// <summary>
        /// Unlike the other operations, this goes through SendForFileAsync, so the caller gets a
        /// FileResponse instead of a deserialized model.
        /// </summary>
        public Task<FileResponse> SaveProfileAsync(ProfileModel model, CancellationToken cancellationToken)
            => SendForFileAsync(HttpMethod.Post, "api/App/SaveProfile", model, cancellationToken);

        public Task<SearchSitesResponse> SearchSitesAsync(string query) => SearchSitesAsync(query, CancellationToken.None);

        public Task<SearchSitesResponse> SearchSitesAsync(string query, CancellationToken cancellationToken)
            => SendAsync<SearchSitesResponse>(HttpMethod.Get, "api/App/SearchSites?query=" + Query(query), null, cancellationToken);

        public Task<ProfileModel> SwitchProfileAsync(System.Guid from, System.Guid to) => SwitchProfileAsync(from, to, CancellationToken.None);

        /// <summary>
        /// Both Guids go in the query string, from first and then to, each through Query and joined
        /// with "&amp;".
        /// </summary>
        public Task<ProfileModel> SwitchProfileAsync(System.Guid from, System.Guid to, CancellationToken cancellationToken)
            => SendAsync<ProfileModel>(HttpMethod.Get, "api/App/SwitchProfile?from=" + Query(from) + "&to=" + Query(to), null, cancellationToken);

        public Task<AppUpdateResponse> UpdateCheckAsync(UpdateRequestModel model) => UpdateCheckAsync(model, CancellationToken.None);

        /// <summary>
        /// UpdateCheck posts its model, while DummyUpdateCheck above is a GET with no body and
        /// returns UpdateResponse rather than AppUpdateResponse.
        /// </summary>
        public Task<AppUpdateResponse> UpdateCheckAsync(UpdateRequestModel model, CancellationToken cancellationToken)
            => SendAsync<AppUpdateResponse>(HttpMethod.Post, "api/App/UpdateCheck", model, cancellationToken);

        /// <summary>
        /// Has no token overload: it always passes CancellationToken.None, so callers cannot cancel
        /// it. The three arguments are appended as masterKey, region and levelOfCare, with the two
        /// ints also going through Query.
        /// </summary>
        public Task<ICollection<ActiveMasterSiteModel>> GetSitesByRegionAndLevelOfCareAsync(string masterKey, int region, int levelOfCare)
            => SendAsync<ICollection<ActiveMasterSiteModel>>(HttpMethod.Get, "api/App/GetSitesByRegionAndLevelOfCare?masterKey=" + Query(masterKey) + "&region=" + Query(region) + "&levelOfCare=" + Query(levelOfCare), null, CancellationToken.None);
    }
}
