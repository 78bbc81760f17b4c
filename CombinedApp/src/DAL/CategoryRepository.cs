/*
 * Repository for Category rows, using only the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class CategoryRepository : GenericRepository<Category>, ICategoryRepository
	{
		public CategoryRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
