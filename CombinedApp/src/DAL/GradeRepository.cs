using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	/// <summary>
	/// Grade lookups use the inherited generic data access unchanged.
	/// </summary>
	public class GradeRepository : GenericRepository<Grade>, IGradeRepository
	{
		public GradeRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
