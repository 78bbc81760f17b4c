/*
 * Repository for AgeRange rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class AgeRangeRepository : GenericRepository<AgeRange>, IAgeRangeRepository
	{
		public AgeRangeRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
