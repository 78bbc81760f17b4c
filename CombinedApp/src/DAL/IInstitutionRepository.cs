/*
 * Inherits IGenericRepository over Organisation unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IInstitutionRepository : IGenericRepository<Organisation>
{
}
