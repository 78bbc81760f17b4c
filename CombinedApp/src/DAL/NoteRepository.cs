/*
 * Repository for Note rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.DAL.Entities;

namespace CombinedApp.DAL
{
	public class NoteRepository : GenericRepository<Note>, INoteRepository
	{

		public NoteRepository(DataContext dataContext) : base(dataContext)
		{
		}


	}
}
