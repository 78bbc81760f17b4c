/*
 * Registers the Android implementations of the app's shared service interfaces with the Prism
 * container when the shared App is built. The download task manager is a singleton; the other
 * services are plain registrations.
 */
using CombinedApp.Droid.Helpers;
using CombinedApp.Droid.Services;
using CombinedApp.Interfaces;
using Prism.Ioc;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.ExportFont("MaterialIcons-Regular.ttf", Alias = "MaterialIcons-Regular")]

namespace CombinedApp.Droid
{
    public class AndroidInitializer : Prism.IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IPushNotification, PushNotifications>();
            // Registered as a singleton, so every resolve of IDownloadTaskManager returns the same
            // AndroidDownloadTaskManager instance and any state it keeps is shared across the app.
            containerRegistry.RegisterSingleton<IDownloadTaskManager, AndroidDownloadTaskManager>();
            containerRegistry.Register<IBrowserLauncher, BrowserLauncher>();
            containerRegistry.Register<IAppChecker, AppChecker>();
            containerRegistry.Register<IKeyboardManager, KeyboardManager>();
        }
    }
}
