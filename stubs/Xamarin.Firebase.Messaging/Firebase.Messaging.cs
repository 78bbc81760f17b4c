// Stand-in for Firebase Cloud Messaging (Xamarin.Firebase.Messaging; namespaces Firebase, Firebase.Messaging):
// FirebaseApp.InitializeApp, FirebaseMessaging.GetToken (the device token is COMBINEDAPP_FCM_TOKEN when set,
// otherwise one made once per process; it arrives asynchronously, as from the service), FirebaseMessagingService
// and RemoteMessage, which a test builds to deliver a push.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp _instance;

        FirebaseApp(Context context)
        {
            ApplicationContext = context;
        }

        public Context ApplicationContext { get; }

        public static FirebaseApp Instance => _instance;

        public static FirebaseApp InitializeApp(Context context)
        {
            lock (typeof(FirebaseApp))
                return _instance ??= new FirebaseApp(context.ApplicationContext ?? context);
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        static readonly Lazy<string> Token = new Lazy<string>(() =>
            Environment.GetEnvironmentVariable("COMBINEDAPP_FCM_TOKEN") is { Length: > 0 } token
                ? token
                : "fcm-" + Guid.NewGuid().ToString("N"));

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>Completes on another thread, as the service's answer does.</summary>
        public Android.Gms.Tasks.Task GetToken()
        {
            var source = new Android.Gms.Tasks.TaskCompletionSource();
            System.Threading.Tasks.Task.Run(() => source.SetResult(new Java.Lang.String(Token.Value)));
            return source.Task;
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification _notification;

        /// <summary>A received push: its id, its data payload and, for a notification message, the notification block.</summary>
        public RemoteMessage(string messageId, IDictionary<string, string> data, Notification notification = null)
        {
            MessageId = messageId;
            Data = data ?? new Dictionary<string, string>();
            _notification = notification;
        }

        public string MessageId { get; }
        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}
