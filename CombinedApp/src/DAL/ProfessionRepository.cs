using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	/// <summary>
	/// Profession lookups use the inherited generic data access unchanged.
	/// </summary>
	public class ProfessionRepository : GenericRepository<Profession>, IProfessionRepository
	{
		public ProfessionRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
