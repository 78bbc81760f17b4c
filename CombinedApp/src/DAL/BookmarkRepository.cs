/*
 * Repository for Bookmark rows, using only the inherited generic operations.
 */
using CombinedApp.DAL.Entities;

namespace CombinedApp.DAL
{
	public class BookmarkRepository : GenericRepository<Bookmark>, IBookmarkRepository
	{
		public BookmarkRepository(DataContext dataContext) : base(dataContext)
		{
		}


	}
}
