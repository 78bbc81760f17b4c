// Stand-in for Xamarin.Essentials' Android entry points (Xamarin.Essentials.Platform): Init keeps the current
// activity; AppContext is the application context. The rest of Essentials is in the Xamarin.Essentials stand-in.
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static Context AppContext => CurrentActivity?.ApplicationContext ?? Application.Context;

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }
}
