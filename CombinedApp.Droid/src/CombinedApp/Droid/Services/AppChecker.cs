using System.Linq;
using Android.Content;
using Android.Content.PM;
using CombinedApp.Interfaces;

namespace CombinedApp.Droid.Services
{
    /// <summary>
    /// An app is installed when some activity on the phone handles a view intent for its URL scheme.
    /// </summary>
    public class AppChecker : IAppChecker
    {
        public bool IsAppInstalled(string appScheme)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(appScheme));
            var handlers = Android.App.Application.Context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return handlers.Any();
        }
    }
}
