/*
 * Inherits IGenericRepository over Category unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface ICategoryRepository : IGenericRepository<Category>
{
}
