/*
 * Builds a list of migration requests for older guides, for use by the CMS migration call.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.Interfaces;

public interface IGuideService
{
	Task<List<CmsMigrationRequestModel>> PopulaeteOldGuidesList();
}
