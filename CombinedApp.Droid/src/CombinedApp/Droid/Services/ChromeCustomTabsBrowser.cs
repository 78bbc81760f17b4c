using System;
using CombinedApp.Interfaces;
using NLog;
using Xamarin.Essentials;

namespace CombinedApp.Droid.Services
{
    /// <summary>
    /// Opens a URL in a Custom Tab over the app (Essentials' Browser uses Custom Tabs on Android).
    /// Registered with DependencyService by MainActivity.
    /// </summary>
    public class ChromeCustomTabsBrowser : IBrowserLauncher
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public async void LaunchBrowser(string url)
        {
            try
            {
                await Browser.OpenAsync(url);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Custom tab {url}");
            }
        }
    }
}
