/*
 * Repository for CategorySpeciality rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class CategorySpecialityRepository : GenericRepository<CategorySpeciality>, ICategorySpecialityRepository
	{
		public CategorySpecialityRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
