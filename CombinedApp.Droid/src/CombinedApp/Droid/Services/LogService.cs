using System.IO;
using System.Reflection;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xamarin.Essentials;

namespace CombinedApp.Droid.Services
{
    /// <summary>
    /// Sends every log line from Debug up to nlog.log in the app data folder, the file the Contact
    /// page attaches.
    /// </summary>
    public class LogService : ILogService
    {
        public void Initialize(Assembly assembly, string assemblyName)
        {
            var config = new LoggingConfiguration();
            var logFile = new FileTarget("logfile")
            {
                FileName = Path.Combine(FileSystem.AppDataDirectory, "nlog.log"),
                Layout = "${longdate} ${level:uppercase=true} " + assemblyName + " ${logger} ${message} ${exception:format=tostring}"
            };
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, logFile);
            LogManager.Configuration = config;
        }
    }
}
