/*
 * Repository for RegionDetail rows, adding nothing to inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class RegionRepository : GenericRepository<RegionDetail>, IRegionRepository
	{
		public RegionRepository(DataContext dataContext) : base(dataContext)
		{
		}

	}
}
