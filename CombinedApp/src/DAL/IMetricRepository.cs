/*
 * Inherits IGenericRepository over MetricModel unchanged and declares no members of its own.
 */
using CombinedApp.ApiClient;

namespace CombinedApp.DAL;

public interface IMetricRepository : IGenericRepository<MetricModel>
{
}
