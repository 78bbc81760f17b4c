/*
 * Records one metric event of a given type. Each optional object id and reference value is left
 * null when not given.
 */
using CombinedApp.Helpers;

namespace CombinedApp.Services;

public interface IRecordMetric
{
    Task RecordMetric(MetricType mtype, string? objectId = null, int? modelType = null, int? ref1 = null, int? ref2 = null, string? ref3 = null);
}
