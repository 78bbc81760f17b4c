using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	/// <summary>
	/// Calculator lookups use the inherited generic data access unchanged.
	/// </summary>
	public class CalculatorRepository : GenericRepository<Calculator>, ICalculatorRepository
	{
		public CalculatorRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
