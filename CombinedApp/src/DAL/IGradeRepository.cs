/*
 * Inherits IGenericRepository over Grade unchanged; GradeRepository implements it with base
 * behaviour.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IGradeRepository : IGenericRepository<Grade>
{
}
