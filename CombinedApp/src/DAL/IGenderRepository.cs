/*
 * Inherits IGenericRepository over Gender unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IGenderRepository : IGenericRepository<Gender>
{
}
