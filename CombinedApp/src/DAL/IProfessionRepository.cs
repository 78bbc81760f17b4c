/*
 * Inherits IGenericRepository over Profession unchanged and adds no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IProfessionRepository : IGenericRepository<Profession>
{
}
