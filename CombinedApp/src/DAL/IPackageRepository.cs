/*
 * Adds package queries to the generic repository: counting active downloads, checking a guide, and
 * flagging it.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IPackageRepository : IGenericRepository<PackageModel>
{
	Task<int> GetCountOfActiveDownloaded();

	Task<bool> GuideExists(int guideId);

	Task<bool> SetDownloadedAndActive(int guideId, bool isActive);
}
