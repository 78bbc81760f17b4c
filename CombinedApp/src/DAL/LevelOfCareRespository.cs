/*
 * Repository for LevelOfCare rows, adding nothing to the inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class LevelOfCareRespository : GenericRepository<LevelOfCare>, ILevelOfCareRepository
	{
		public LevelOfCareRespository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
