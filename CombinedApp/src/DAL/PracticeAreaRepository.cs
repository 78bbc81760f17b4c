using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	/// <summary>
	/// Practice area lookups use the inherited generic data access unchanged.
	/// </summary>
	public class PracticeAreaRepository : GenericRepository<PracticeArea>, IPracticeAreaRepository
	{
		public PracticeAreaRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
