/*
 * Repository for MetricModel rows, adding nothing to inherited generic operations.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
	public class MetricRepository : GenericRepository<MetricModel>, IMetricRepository
	{
		public MetricRepository(DataContext dataContext) : base(dataContext)
		{
		}
	}
}
