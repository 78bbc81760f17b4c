// Stand-in for Mono.Android's Android.Content.PM (LaunchMode, ConfigChanges, PackageManager): the package manager
// resolves an intent against the intent filters of the activities loaded here, plus the URL schemes of other apps
// a test declares installed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>URL schemes of other apps installed on the stand-in phone (none unless a test adds some).</summary>
        public static readonly List<string> InstalledSchemes = new List<string>();

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var scheme = intent.Data?.Scheme;
            var found = new List<ResolveInfo>();
            lock (InstalledSchemes)
            {
                found.AddRange(InstalledSchemes.Where(s => string.Equals(s, scheme, StringComparison.OrdinalIgnoreCase))
                    .Select(s => new ResolveInfo { ActivityInfo = new ActivityInfo { Name = s, PackageName = s } }));
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

                foreach (var type in types.Where(t => typeof(Activity).IsAssignableFrom(t)))
                {
                    // Only action and scheme are compared and the flags are ignored, whereas
                    // Android also matches categories, host and path, and with MatchDefaultOnly
                    // keeps only filters that list CategoryDefault.
                    var matches = type.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                        f.Actions.Contains(intent.Action)
                        && (f.DataScheme == null ? scheme == null : string.Equals(f.DataScheme, scheme, StringComparison.OrdinalIgnoreCase)));
                    if (matches)
                        found.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { Name = type.FullName, PackageName = Application.Context.PackageName } });
                }
            }
            return found;
        }
    }
}
