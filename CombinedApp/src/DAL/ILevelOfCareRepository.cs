/*
 * Inherits IGenericRepository over LevelOfCare unchanged and adds no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface ILevelOfCareRepository : IGenericRepository<LevelOfCare>
{
}
