// Stand-in for Xamarin.Forms' Android entry point (Xamarin.Forms.Forms in Xamarin.Forms.Platform.Android): Init
// gives Xamarin.Forms' core a platform off the phone - Device.PlatformServices, Device.Info, the system resources
// provider - and starts answering page alerts and action sheets (PlatformDialogs).
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly List<string> Flags = new List<string>();

        public static bool IsInitialized { get; private set; }

        public static global::Android.Content.Context Context { get; private set; }

        /// <summary>Flags are taken before Init; each call adds its flags.</summary>
        public static void SetFlags(params string[] flags)
        {
            lock (Flags)
                Flags.AddRange(flags.Where(f => !Flags.Contains(f)));
        }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Device.Info = new AndroidDeviceInfo();
            lock (Flags)
                Device.SetFlags(Flags.ToList());
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            PlatformDialogs.Subscribe();
            IsInitialized = true;
        }
    }
}
