/*
 * Inherits IGenericRepository over Bookmark unchanged and adds no members of its own.
 */
using CombinedApp.DAL.Entities;

namespace CombinedApp.DAL;

public interface IBookmarkRepository : IGenericRepository<Bookmark>
{
}
