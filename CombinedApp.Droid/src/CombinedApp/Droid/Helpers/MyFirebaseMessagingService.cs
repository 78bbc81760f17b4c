/*
 * Receives Firebase Cloud Messaging callbacks on Android and turns each message into either an
 * in-app alert dialog or a system notification. New device tokens are logged and broadcast through
 * MessagingCenter. Incoming messages are routed by shape: a notification payload with a title, a
 * "default" data entry, a "message" entry that parses as an EventMessage, or the raw "message"
 * text. Every displayed path ends in SendNotification, which checks App.IsInForeground to pick a
 * dialog or a tray notification. Both paths need MainActivity.Instance to be set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CombinedApp.Extensions;
using Firebase.Messaging;
using NLog;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using CombinedApp.ApiClient;
using CombinedApp.Models;
using CombinedApp.DAL;
using CombinedApp.Interfaces;

namespace CombinedApp.Droid.Helpers
{
    /// <summary>
    /// The MESSAGING_EVENT intent filter is what lets the Firebase library deliver tokens and
    /// messages to this service.
    /// </summary>
    [Service(Name = "CombinedApp.Droid.Helpers.MyFirebaseMessagingService"),IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        private NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        private const string TAG = "MyFirebaseMsgService";
        public override void OnNewToken(string deviceToken)
        {
            base.OnNewToken(deviceToken);
            Logger.Info("DeviceToken: " + deviceToken);
            // The Prism application is the sender, so subscribers must register on that sender
            // type with the "RefreshedToken" key to receive the token string.
            MessagingCenter.Send(Prism.PrismApplicationBase.Current, "RefreshedToken", deviceToken);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            Logger.Info("RECEIVED A PUSH NOTIFICATION: " + message.MessageId);

            // Any exception raised while routing, such as from dictionary or JSON handling, is
            // logged and swallowed instead of escaping from the service callback.
            try
            {
                var notification = message.GetNotification();
                if (notification != null)
                {
                    var messageBody = notification.Body;
                    // A notification payload with no title is dropped without a trace. The title
                    // itself is not passed on, so SendNotification falls back to its default
                    // title.
                    if (!string.IsNullOrEmpty(notification.Title))
                    {
                        SendNotification(messageBody, message.Data);
                    }
                }
                else
                {
                    // Missing keys fall back to "" rather than throwing. If both keys are present,
                    // "default" wins and "message" is ignored.
                    var plMessage = message.Data.ContainsKey("message") ? message.Data["message"] : "";
                    var messageBody = message.Data.ContainsKey("default") ? message.Data["default"] : "";
                    if (messageBody != "")
                    {
                        SendNotification(messageBody, message.Data);
                    }
                    else
                    {
                        // The "message" entry is treated as an app event only when it parses as
                        // EventMessage; otherwise its raw text is shown as it stands.
                        if (plMessage.TryParseJsonToType<EventMessage>(out var eventMessage))
                        {
                            Logger.Info("Sending " + eventMessage.MessageType + " / " + eventMessage.MessageAction + " via MessagingCenter");
                            // The event is broadcast to in-app subscribers whatever the foreground
                            // state. The checks below only decide whether a background
                            // notification is added as well.
                            MessagingCenter.Send(Prism.PrismApplicationBase.Current, "pushNotification", eventMessage);

                            // This task is not awaited, so OnMessageReceived returns at once.
                            // Exceptions thrown inside the task are not handled by the try/catch
                            // around it.
                            Task.Run(async () => {
                                if (!App.IsInForeground)
                                {
                                    if (eventMessage.MessageType == "GU")
                                    {
                                        // An event of this type notifies only if its Content
                                        // parses as GuideUpdateEventModel and a stored package
                                        // with the same GuideId exists and is active. Otherwise
                                        // nothing is shown.
                                        if (eventMessage.Content.TryParseJsonToType<GuideUpdateEventModel>(out var guModel))
                                        {
                                            // The repository is resolved from a fresh container
                                            // scope that lives only for this lookup.
                                            using (var sc = ContainerLocator.Container.CreateScope())
                                            {
                                                var pkgRepository = sc.Resolve<IPackageRepository>();
                                                var package = await pkgRepository.FindAsync(p => p.GuideId == guModel.GuideId);
                                                if (package != null && package.IsActive)
                                                {
                                                    SendNotification(eventMessage.Summary, message.Data);
                                                }
                                            }
                                        }
                                    }
                                    // This is a separate if, not an else-if. Events of this type
                                    // always notify while in the background, and any other type is
                                    // only broadcast.
                                    if (eventMessage.MessageType == "BR")
                                    {
                                        SendNotification(eventMessage.Summary, message.Data);
                                    }
                                }
                            });
                        }
                        else
                        {
                            SendNotification(plMessage, message.Data);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Push Notification Exception");
            }
        }
        // Public and static so PushNotifications can reuse it. The title defaults to "MicroGuide",
        // and data must not be null on the background path because its keys are iterated.
        public static void SendNotification(string messageBody, IDictionary<string, string> data, string title = "MicroGuide")
        {
            if (App.IsInForeground)
            {
                // The dialog is built on the main thread because callers may arrive on a worker
                // thread, such as the Task.Run above.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var notificationDialog = new Android.App.AlertDialog.Builder(MainActivity.Instance).Create();
                    notificationDialog.SetTitle(title);
                    notificationDialog.SetMessage(messageBody);
                    notificationDialog.SetIcon(Resource.Drawable.appicon);
                    // The empty handler means pressing OK only dismisses the dialog.
                    notificationDialog.SetButton("OK", (c, ev) =>
                    {
                    });
                    notificationDialog.Show();
                });
            }
            else
            {
                var intent = new Intent(MainActivity.Instance, typeof(MainActivity));
                // ClearTop means that if MainActivity is already in the task, the activities above
                // it are closed instead of stacking a new copy.
                intent.AddFlags(ActivityFlags.ClearTop);
                // Each data entry is copied as a string extra, so MainActivity can read the push
                // payload when the notification is tapped.
                foreach (string key in data.Keys)
                {
                    intent.PutExtra(key, data[key]);
                }
                // NOTIFICATION_ID doubles as the request code, and OneShot lets the pending intent
                // fire only once.
                var pendingIntent = PendingIntent.GetActivity(MainActivity.Instance, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);
                var notificationBuilder = new NotificationCompat.Builder(MainActivity.Instance, MainActivity.CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.appicon)
                    .SetColor(ContextCompat.GetColor(MainActivity.Instance, Resource.Color.microGuideRed))
                    .SetContentTitle(title)
                    .SetContentText(messageBody)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageBody))
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent);
                var notificationManager = NotificationManagerCompat.From(MainActivity.Instance);
                // Because the ID is fixed, each new notification from here replaces the previous
                // one in the tray instead of adding another.
                notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
            }
        }
    }
}
