/*
 * Implements IPushNotification on Android by delegating display to
 * MyFirebaseMessagingService.SendNotification and reading the system notification settings.
 */
using Android.App;
using AndroidX.Core.App;
using CombinedApp.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CombinedApp.Droid.Helpers
{
    internal class PushNotifications : IPushNotification
    {
        public void DisplayPushNotification(string title, string body, object data = null)
        {
            // Any data that is not an IDictionary<string, string>, including null, becomes an
            // empty dictionary, because SendNotification iterates the keys.
            MyFirebaseMessagingService.SendNotification(body, data as IDictionary<string, string> ?? new Dictionary<string, string>(), title);
        }

        public bool IsRegistered()
        {
            var notificationManager = NotificationManagerCompat.From(Application.Context);
            // Here "registered" only means the user has not disabled notifications for the app.
            return notificationManager.AreNotificationsEnabled();
        }

        public Task<bool> RegisterForNotifications()
        {
            throw new System.NotImplementedException();
        }
    }
}
