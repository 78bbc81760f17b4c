/*
 * Inherits IGenericRepository over AppSiteModel unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IAppSiteRepository : IGenericRepository<AppSiteModel>
{
}
