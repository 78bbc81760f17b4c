/*
 * Inherits IGenericRepository over CategoryServiceType unchanged and adds no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface ICategoryServiceTypeRepository : IGenericRepository<CategoryServiceType>
{
}
