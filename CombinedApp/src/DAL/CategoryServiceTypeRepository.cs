/*
 * Repository for CategoryServiceType rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class CategoryServiceTypeRepository : GenericRepository<CategoryServiceType>, ICategoryServiceTypeRepository
	{
		public CategoryServiceTypeRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
