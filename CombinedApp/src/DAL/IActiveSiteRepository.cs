/*
 * Inherits IGenericRepository over ActiveSiteModel unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IActiveSiteRepository : IGenericRepository<ActiveSiteModel>
{
}
