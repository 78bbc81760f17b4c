/*
 * Sets up logging for a given assembly under the assembly name passed with it.
 */
using System.Reflection;

namespace CombinedApp;

public interface ILogService
{
    void Initialize( Assembly assembly, string assemblyName );
}
