/*
 * Hosts the Xamarin.Forms app on Android and runs its startup in a fixed order. The order is crash
 * reporting, global exception hooks, Forms and library initialization, loading App, then Firebase
 * messaging and the periodic metrics job. Runtime events reach the shared code as MessagingCenter
 * messages sent from PrismApplicationBase.Current: "RefreshedToken", "NotificationLaunch" and
 * "UnhandledException". This activity also listens for "OpenSettings" while it is alive. It also
 * adapts platform behaviour: Facebook login results, a fixed font scale and a back button that
 * opens the flyout menu before leaving the root page.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Extensions;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Work;
using CombinedApp.Droid.Helpers;
using CombinedApp.Droid.Services;
using CombinedApp.Helpers;
using CombinedApp.Services;
using Firebase;
using Firebase.Messaging;
using Newtonsoft.Json;
using NLog;
using Prism;
using Prism.Ioc;
using Sentry;
using SQLitePCL;
using Syncfusion.XForms.Android.PopupLayout;
using Xamarin.Auth.Presenters.XamarinAndroid;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Essentials;
using Xamarin.Facebook;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CombinedApp.Droid
{
    [Activity(Label = "MicroGuide", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme",
        LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [Service(Exported = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        static readonly string TAG = "CombinedApp";
        internal static readonly string CHANNEL_ID = "combinedapp_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;
        /// <summary>
        /// Created in OnCreate before base.OnCreate; OnActivityResult forwards every result to it.
        /// </summary>
        public static ICallbackManager CallbackManager;

        /// <summary>
        /// Set on each OnCreate, so it points at the most recently created activity; OnBackPressed
        /// reads DoBack through it.
        /// </summary>
        public static MainActivity Instance { get; private set; }


        protected override async void OnCreate(Bundle bundle)
        {
            Instance = this;


            // Runs before the other startup steps, so exceptions they raise happen after Sentry is
            // configured; the DSN and environment come from Constants.
            SentryXamarin.Init(o =>
            {
                o.AddXamarinFormsIntegration();
                o.Dsn = Constants.SentryDsn();
                o.Environment = Constants.BuildAgent;
            });


            Intent.SetFlags(ActivityFlags.ClearTop);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;
            DependencyService.Register<ChromeCustomTabsBrowser>();
            CallbackManager = CallbackManagerFactory.Create();
            // Xamarin.Forms feature flags only take effect when set before Forms.Init below.
            Forms.SetFlags("SwipeView_Experimental");
            Forms.SetFlags("CollectionView_Experimental");

            base.OnCreate(bundle);

            //Essentials Xamarin
            Xamarin.Essentials.Platform.Init(this, bundle);

            Forms.Init(this, bundle);

            AuthenticationConfiguration.Init(this, bundle);

            // Sets up the SQLitePCL native provider, which must happen before any SQLite
            // connection is opened.
            Batteries_V2.Init();

            InitializeNLog();

            // Needs Forms.Init to have run; AndroidInitializer adds the Android service
            // registrations to the container.
            LoadApplication(new App(new AndroidInitializer()));

            SfPopupLayoutRenderer.Init();

            Window.SetSoftInputMode(SoftInput.AdjustPan);


            // Firebase must be initialized before FirebaseMessaging.Instance is used below.
            FirebaseApp.InitializeApp(this);
            if (IsPlayServicesAvailable())
            {
                CreateNotificationChannel();
            }

            //Push Notifications FCM
            try
            {
                // OnCreate is async void, so this await returns control to Android and the
                // remaining lines run later. A failed token request is caught below, and so is a
                // null token, whose ToString call throws NullReferenceException.
                var token = await FirebaseMessaging.Instance.GetToken();

                Android.Util.Log.Debug(TAG, "CurrentToken: " + token);
                MessagingCenter.Send(PrismApplicationBase.Current, "RefreshedToken", token.ToString());
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug(TAG, "Refreshed token: Failed" + e.Message);
            }


            // Only the launching intent is checked here; with SingleTop, a relaunch while the
            // activity is on top goes to OnNewIntent, which does not forward extras.
            if (Intent?.Extras != null)
            {
                MessagingCenter.Send(PrismApplicationBase.Current, "NotificationLaunch", JsonConvert.SerializeObject(Intent.Extras));

                foreach (var key in Intent.Extras.KeySet())
                {
                    var value = Intent.Extras.GetString(key);
                    Android.Util.Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                }
            }

            // Runs on every OnCreate; the unique "Metrics" name keeps one scheduled job rather
            // than adding another.
            StartMetricsWorker();


            // This activity subscribes, and unsubscribes in OnDestroy, so a recreated activity's
            // handler replaces the old one.
            MessagingCenter.Subscribe<PrismApplicationBase>(this, "OpenSettings",
                async (sender) =>
                {
                    Console.WriteLine("Android project app settings ");

                    StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                        Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
                }, null);
        }

        static void StartMetricsWorker()
        {
            // WorkManager raises any periodic interval below its 15-minute minimum to that
            // minimum, so smaller configured values do not run more often.
            var metricsInterval = Constants.MetricsIntervalMilliseconds();
            Constraints constraints =
                new Constraints.Builder().SetRequiredNetworkType(NetworkType.Connected).Build();

            PeriodicWorkRequest simpleWork = PeriodicWorkRequest.Builder
                    .From<MetricsWorker>(TimeSpan.FromMilliseconds(metricsInterval))
                .SetConstraints(constraints)
                .Build();
            // ExistingPeriodicWorkPolicy.Replace cancels any pending "Metrics" request and
            // enqueues this one with the current interval and network constraint.
            WorkManager
                .GetInstance(Xamarin.Essentials.Platform.AppContext)
                .EnqueueUniquePeriodicWork("Metrics", ExistingPeriodicWorkPolicy.Replace, simpleWork);
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<PrismApplicationBase>(this, "OpenSettings");
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        /// <summary>
        /// Passes this activity's assembly and its simple name to LogService.Initialize; the
        /// logging setup itself lives in LogService.
        /// </summary>
        void InitializeNLog()
        {
            var thisAssembly = GetType().Assembly;
            var assemblyName = thisAssembly.GetName().Name;
            var logService = new LogService();
            logService.Initialize(thisAssembly, assemblyName);
        }

        /// <summary>
        /// Only the exception message is forwarded here, while the other two handlers send the full
        /// exception serialized as indented JSON on the same "UnhandledException" message.
        /// </summary>
        void AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            MessagingCenter.Send(PrismApplicationBase.Current, "UnhandledException", e.Exception.Message);
        }

        void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            MessagingCenter.Send(PrismApplicationBase.Current, "UnhandledException",
                JsonConvert.SerializeObject(e.Exception, Newtonsoft.Json.Formatting.Indented));
        }

        void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MessagingCenter.Send(PrismApplicationBase.Current, "UnhandledException",
                JsonConvert.SerializeObject(e.ExceptionObject, Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// Returns true only when the result code is Success. For a user-resolvable problem it logs
        /// the error text and returns false. For any other failure it also finishes the activity,
        /// so no notification channel is created either way.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                Android.Util.Log.Debug(TAG, "This device is not supported");
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Android.Util.Log.Debug(TAG,
                        GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Android.Util.Log.Debug(TAG, "This device is not supported");
                    Finish();
                }

                return false;
            }

            Android.Util.Log.Debug(TAG, "Google Play Services is available.");
            return true;
        }

        void CreateNotificationChannel()
        {
            // Notification channels are new in API 26 (and not a part of the
            // support library). There is no need to create a notification
            // channel on older versions of Android.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            NotificationChannel channel = new NotificationChannel(CHANNEL_ID,
                "FCM Notifications",
                NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            NotificationManager notificationManager =
                (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }


        //Facebook auth callback
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            CallbackManager.OnActivityResult(requestCode, Convert.ToInt32(resultCode), data);
        }


        /// <summary>
        /// Copies the incoming configuration before changing it, so only this activity's context
        /// gets the forced font scale of 1.
        /// </summary>
        protected override void AttachBaseContext(Context @base)
        {
            Android.Content.Res.Configuration configuration =
                new Android.Content.Res.Configuration(@base.Resources.Configuration);
            configuration.FontScale = 1f;// IMPORTANT
            // The configuration context is built from @base, the activity's own context.
            base.AttachBaseContext(@base.CreateConfigurationContext(configuration));
        }

        /// <summary>
        /// When DoBack is false the press is consumed, so the activity stays open.
        /// </summary>
        public override void OnBackPressed()
        {
            if (Instance.DoBack)
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// The getter has a side effect: when the current tab has one page and the menu is closed,
        /// it opens the menu and returns false. For example, with a stack of 1 and IsPresented
        /// false, the first back press opens the menu. The next press sees IsPresented true,
        /// returns true and performs the normal back action. Any other MainPage or Detail shape
        /// returns true.
        /// </summary>
        public bool DoBack
        {
            get
            {
                var doBack = false;

                //get the root page
                if (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage is { } root)
                {
                    //get the current page in the tabbed page
                    if ((root.Detail as TabbedPage)?.CurrentPage is { } detail)
                    {
                        // A stack deeper than one page or an open menu lets the normal back
                        // navigation run.
                        doBack = detail.Navigation.NavigationStack.Count > 1 || root.IsPresented;
                    }
                    else
                    {
                        return true;
                    }


                    if (!doBack)
                    {
                        // Here IsPresented is always false, because doBack would otherwise be
                        // true, so this line opens the menu.
                        root.IsPresented = !root.IsPresented;
                        return false;
                    }

                    return true;
                }

                return true;
            }
        }
    }
}
