/*
 * Wraps the app's HTTP calls, which cover site search, guide lists, profile saves, PIN checks,
 * update checks and file downloads. Several return types are nullable tasks. Those methods may
 * return null instead of a task, so callers must check before awaiting.
 */
using System.Threading.Tasks;

namespace CombinedApp.Services;

using CombinedApp.ApiClient;

public interface IHttpService
{
    Task<AppGuidesModel> GetGuidesBySiteMasterKeyAsync(string masterkey);

    Task<SearchSitesResponse> SearchSitesAsync(string query);

    Task<SearchSitesResponse> NearSitesAsync(DistanceQueryRequestModel request);

    Task<CmsMigrationResponse> CmsMigrationAsync(IEnumerable<CmsMigrationRequestModel> migrations);

    Task<FileResponse> SaveProfileAsync(ProfileModel model);

    Task<ICollection<ActiveMasterSiteModel>> GetSitesByRegionAndLevelOfCareAsync(string masterKey, int region, int levelOfCare);

    Task<bool> CheckPinAsync(CheckSecureGuideModel model);

    /// <summary>
    /// The task itself may be null, so await it only after a null check. The old package id is
    /// optional.
    /// </summary>
    Task<ICollection<UpdateResponse>>? UpdateCheckWrapper( string shortcode, int guideId, int? oldPackageId = null );

    Task<AppUpdateResponse>? UpdateCheckOnlyAsync( string shortcode, int guideId, int? oldPackageId = null );

    Task<string>? DownloadJsonFromUrl( string jsonUrl );

    Task<ICollection<UpdateResponse>>? DownloadUpdateResponseFromUrl( string url );

    Task<bool>? RefreshActiveGuidesAsync();

    /// <summary>
    /// Saves the downloaded file under the given filename.
    /// </summary>
    Task DownloadFileAsync(string sourceUrl, string filename);

    /// <summary>
    /// Returns true when the file could not be downloaded or saved, and false on success.
    /// </summary>
    Task<bool> DownloadFileToLocalFolderAsync(string sourceUrl, string outputDirectory);
}
