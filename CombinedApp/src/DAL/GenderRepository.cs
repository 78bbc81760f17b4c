/*
 * Repository for Gender rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class GenderRepository : GenericRepository<Gender>, IGenderRepository
	{
		public GenderRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
