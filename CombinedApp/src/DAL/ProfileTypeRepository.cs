/*
 * Repository for ProfileType rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class ProfileTypeRepository : GenericRepository<ProfileType>, IProfileTypeRepository
	{
		public ProfileTypeRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
