/*
 * Receives the browser's OAuth login and logout redirects and hands the result back to the
 * Xamarin.Forms app through MessagingCenter. OnCreate reports "UserLoggedOut" for the logout path.
 * Otherwise it sends "UserLoggedIn" with the URI fragment, or with the query when there is no
 * fragment. It then brings MainActivity to the front with the full URI as the "uri" extra and
 * finishes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Prism;
using Xamarin.Forms;

namespace CombinedApp.Droid.Helpers
{
    /// <summary>
    /// Both filters share the scheme and differ only by path, which is what OnCreate checks to tell
    /// logout from login.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "com.googleusercontent.apps.YOUR_GOOGLE_CLIENT_ID", DataPath = "/oauth2redirect")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "com.googleusercontent.apps.YOUR_GOOGLE_CLIENT_ID", DataPath = "/oauthLogoutRedirect")]

    [Activity(Label = "CombinedApp.Droid.Helpers.MyFirebaseMessagingService", Exported = true)]
    public class OidcCallbackActivity : Activity
    {
        public OidcCallbackActivity()
        {
            Log.Debug("OidcCallbackActivity", "constructing OidcCallbackActivity");
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var intent = new Intent(this, typeof(MainActivity));
            // ReorderToFront brings an existing MainActivity forward instead of creating another
            // instance on top.
            intent.AddFlags(ActivityFlags.ReorderToFront);
            intent.PutExtra("uri", Intent.Data.ToString());
            if(Intent.Data.Path == "/oauthLogoutRedirect")
            {
                MessagingCenter.Send(PrismApplicationBase.Current, "UserLoggedOut");
            }
            else if (Intent.Data.Fragment != null)
            {
                MessagingCenter.Send(PrismApplicationBase.Current, "UserLoggedIn", Intent.Data.Fragment.ToString());
            }
            else
            {
                MessagingCenter.Send(PrismApplicationBase.Current, "UserLoggedIn", Intent.Data.Query.ToString());
            }
            // Finish runs after starting MainActivity, so this activity does not stay on the back
            // stack.
            StartActivity(intent);
            Finish();
        }

        public static event Action<string> Callbacks;
    }
}
