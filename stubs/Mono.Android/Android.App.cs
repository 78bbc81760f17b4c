// Stand-in for Mono.Android's Android.App (Activity, Application, Service, the manifest attributes, AlertDialog,
// Notification, NotificationChannel, NotificationManager, PendingIntent, Result): activities run the lifecycle
// Instrumentation drives; dialogs shown and notifications posted are kept in public lists a test can read.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataPath { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Application : ContextWrapper
    {
        static Application _current;
        static readonly object Gate = new object();

        /// <summary>
        /// The constructor is private, so an app cannot subclass Application here as it does on
        /// Android.
        /// </summary>
        Application(Context @base) : base(@base)
        {
        }

        /// <summary>The application context; its package is named after the first activity's namespace.</summary>
        public static Context Context => Create(Assembly.GetEntryAssembly()?.GetName().Name ?? "app");

        internal static Context Create(string packageName)
        {
            lock (Gate)
                return _current ??= new Application(new ContextImpl(packageName.ToLowerInvariant(), new Configuration()));
        }
    }

    public class Activity : ContextWrapper
    {
        public Activity()
        {
            Application.Create(GetType().Namespace ?? GetType().Name);
            // A new activity already holds a main launcher intent naming itself, whereas on
            // Android Intent stays null until the system attaches the activity with the intent
            // that started it.
            Intent = new Intent(Intent.ActionMain) { Component = GetType() }.AddCategory(Intent.CategoryLauncher);
        }

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }

        public virtual void Finish()
        {
            // Finishing only sets the flag and runs no callbacks; on Android the system then
            // pauses, stops and destroys the activity.
            IsFinishing = true;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>
    /// Drives activities the way the phone does: creates one for an intent, attaches its base context and calls
    /// its lifecycle on the main thread. An exception escaping a callback goes to AndroidEnvironment.UnhandledExceptionRaiser first.
    /// </summary>
    public class Instrumentation : Java.Lang.Object
    {
        /// <summary>Every intent an app asked to start, in order.</summary>
        public static readonly List<Intent> StartedActivities = new List<Intent>();

        internal static void RecordStart(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
        }

        public Activity NewActivity(Type activityType, Intent intent)
        {
            Application.Create(activityType.Namespace ?? activityType.Name);
            var activity = (Activity)Activator.CreateInstance(activityType);
            if (intent != null)
                activity.Intent = intent;
            activity.Attach(Application.Context);
            return activity;
        }

        public void CallActivityOnCreate(Activity activity, Bundle icicle) => Run(() => activity.PerformCreate(icicle));
        public void CallActivityOnStart(Activity activity) => Run(activity.PerformStart);
        public void CallActivityOnResume(Activity activity) => Run(activity.PerformResume);
        public void CallActivityOnPause(Activity activity) => Run(activity.PerformPause);
        public void CallActivityOnStop(Activity activity) => Run(activity.PerformStop);
        public void CallActivityOnDestroy(Activity activity) => Run(activity.PerformDestroy);
        public void CallActivityOnNewIntent(Activity activity, Intent intent) => Run(() => activity.PerformNewIntent(intent));
        public void CallActivityOnActivityResult(Activity activity, int requestCode, Result resultCode, Intent data)
            => Run(() => activity.PerformActivityResult(requestCode, resultCode, data));

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void RunOnMainSync(Action runner) => Looper.MainLooper.Send(runner);

        /// <summary>A lifecycle callback runs on the main thread.</summary>
        static void Run(Action callback) => Looper.MainLooper.Send(() =>
        {
            try
            {
                callback();
            }
            catch (Exception e) when (Android.Runtime.AndroidEnvironment.Raise(e))
            {
            }
        });
    }

    /// <summary>
    /// This service has no members, whereas on Android OnBind is abstract and the system drives
    /// OnCreate, OnStartCommand and OnDestroy.
    /// </summary>
    public class Service : ContextWrapper
    {
    }

    public class Dialog : Java.Lang.Object
    {
        public bool IsShowing { get; private set; }

        public virtual void Show()
        {
            IsShowing = true;
        }

        public virtual void Dismiss()
        {
            IsShowing = false;
        }
    }

    public class AlertDialog : Dialog
    {
        /// <summary>Every alert dialog shown, in order.</summary>
        public static readonly List<AlertDialog> Shown = new List<AlertDialog>();

        protected AlertDialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public int IconId { get; private set; }
        public List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons { get; } = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetIcon(int iconId) => IconId = iconId;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
            => Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));

        public override void Show()
        {
            base.Show();
            lock (Shown)
                Shown.Add(this);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;

            public Builder(Context context)
            {
                _context = context;
            }

            public AlertDialog Create() => new AlertDialog(_context);
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public int SmallIcon { get; set; }
        public int Color { get; set; }
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }
        public string BigText { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>Channels created, by id.</summary>
        public static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        /// <summary>Every notification posted, in order, with the id it was posted under.</summary>
        public static readonly List<(int Id, Notification Notification)> Posted = new List<(int, Notification)>();

        /// <summary>Whether the user lets the app post notifications (the phone's setting).</summary>
        public static bool NotificationsEnabled { get; set; } = true;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels)
                Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            if (!NotificationsEnabled)
                return;
            // Each post adds an entry, even under an id already posted and for a channel never
            // created, whereas Android replaces the notification with the same id and, from
            // Android 8, drops one whose channel does not exist.
            lock (Posted)
                Posted.Add((id, notification));
        }

        public bool AreNotificationsEnabled() => NotificationsEnabled;
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000,
        OneShot = 0x40000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        /// <summary>The intent the phone starts when the user taps what carries this.</summary>
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, requestCode, intent, flags);
    }
}
