// Stand-in for Microsoft AppCenter Crashes (Microsoft.AppCenter.Crashes): TrackError logs the error through NLog and records it in Crashes.Tracked.
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static readonly Logger Logger = LogManager.GetLogger("AppCenter.Crashes");

        /// <summary>Every error tracked so far, with its properties.</summary>
        public static List<(Exception Exception, IDictionary<string, string> Properties)> Tracked { get; } = new List<(Exception, IDictionary<string, string>)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (Tracked) Tracked.Add((exception, properties));
            var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Logger.Error(exception, "Tracked error" + props);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    // The code imports this namespace but uses nothing in it; this type makes the namespace exist.
    public static class Analytics { }
}
