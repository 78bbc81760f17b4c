/*
 * Sends stored metrics to the server and reports success as a boolean.
 */
using CombinedApp.Models;

namespace CombinedApp.Interfaces;

public interface IMetricsService
{
	Task<bool> SendMetricsToServer();
}
