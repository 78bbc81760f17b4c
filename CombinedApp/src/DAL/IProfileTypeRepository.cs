/*
 * Inherits IGenericRepository over ProfileType unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IProfileTypeRepository : IGenericRepository<ProfileType>
{
}
