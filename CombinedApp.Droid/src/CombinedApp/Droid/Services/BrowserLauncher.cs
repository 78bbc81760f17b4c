using System;
using CombinedApp.Interfaces;
using NLog;
using Xamarin.Essentials;

namespace CombinedApp.Droid.Services
{
    /// <summary>
    /// Opens links (partner app, store pages) in the phone's browser.
    /// </summary>
    public class BrowserLauncher : IBrowserLauncher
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
                Logger.Error(e, $"LaunchBrowser {url}");
            }
        }
    }
}
