/*
 * Inherits IGenericRepository over PracticeArea unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IPracticeAreaRepository : IGenericRepository<PracticeArea>
{
}
