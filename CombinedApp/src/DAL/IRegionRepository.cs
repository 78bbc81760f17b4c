/*
 * Inherits IGenericRepository over RegionDetail unchanged and adds no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IRegionRepository : IGenericRepository<RegionDetail>
{
}
