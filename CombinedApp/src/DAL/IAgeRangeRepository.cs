/*
 * Inherits IGenericRepository over AgeRange unchanged and adds no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IAgeRangeRepository : IGenericRepository<AgeRange>
{
}
