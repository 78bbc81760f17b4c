/*
 * Repository for Organisation rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class InstitutionRepository : GenericRepository<Organisation>, IInstitutionRepository
	{
		public InstitutionRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
