// Stand-in for Xamarin.Auth's Android presenter setup (Xamarin.Auth, namespace
// Xamarin.Auth.Presenters.XamarinAndroid): Init keeps the activity that sign-in screens are shown from.
using Android.App;
using Android.OS;

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    public static class AuthenticationConfiguration
    {
        public static Activity Activity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}
