/*
 * Inherits IGenericRepository over CategorySpeciality unchanged and declares no members of its
 * own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface ICategorySpecialityRepository : IGenericRepository<CategorySpeciality>
{
}
