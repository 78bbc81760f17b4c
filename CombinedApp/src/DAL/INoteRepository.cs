/*
 * Inherits IGenericRepository over Note unchanged and adds no members of its own.
 */
using CombinedApp.DAL.Entities;

namespace CombinedApp.DAL;

public interface INoteRepository : IGenericRepository<Note>
{
}
