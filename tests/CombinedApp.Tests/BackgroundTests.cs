/*
 * Integration tests that run the whole app in the test process and check what it does with
 * background work. Each test either starts a new app through PhoneApp, or reuses one, and gets a
 * guide open with OpenGuideAsync. It then calls the Firebase messaging service, an activity
 * lifecycle method or WorkManager directly. It polls the database, preferences, dialog and
 * notification records, files or the local server until the expected effect shows. All tests share
 * process-wide state (App's static members, the Prism container, the static records of dialogs and
 * notifications), and the assembly turns off parallel test runs, so they run one after another.
 */
using Android.App;
using AndroidX.Work;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Droid;
using CombinedApp.Droid.Helpers;
using CombinedApp.Droid.Services;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Resources;
using CombinedApp.Services;
using CombinedApp.ViewModels;
using CombinedApp.Views.Content;
using CombinedApp.Views.Login;
using CombinedApp.Views.Walkthrough;
using Firebase.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace CombinedApp.Tests
{
    /// <summary>
    /// Push messages, push registration, guide updates, metrics, logging and the Android parts, from the app's start.
    /// </summary>
    public class BackgroundTests
    {
        /// <summary>
        /// Interlocked.Increment runs before use, so the first event gets id 1001, then 1002, and
        /// so on. Being static, the counter keeps rising across tests, so a later push always has a
        /// higher id than an earlier one in the same run.
        /// </summary>
        static int nextEventId = 1000;

        /// <summary>
        /// Without a phone: a first start where the user skips sign-in (LoginSuccessPage gives the visitor id).
        /// Then the guide is got through the app's own update check and opened, as picking it in the guide list does.
        /// </summary>
        static async Task<PhoneApp> OpenGuideAsync(PhoneApp phone = null, int guideId = 1000, int packageId = 2000)
        {
            // With no phone given, a new app is started and taken through the first-run path.
            // Given one, only the update check and guide open run again, which is how tests reopen
            // the same guide or switch guides on one app.
            if (phone == null)
            {
                phone = await PhoneApp.StartAsync();
                var walkthrough = await phone.WaitForAsync<WalkthroughCarouselPage, WalkthroughCarouselPageViewModel>();
                await Device.InvokeOnMainThreadAsync(() => walkthrough.SkipCommand.Execute());
                // Queued before the skip, so the next alert the app raises is answered with Accept
                // rather than the empty-queue default of false (Cancel).
                PlatformDialogs.AlertAnswers.Enqueue(true);
                var signIn = await phone.WaitForAsync<SignInPage, SignInPageViewModel>();
                await Device.InvokeOnMainThreadAsync(() => signIn.SkipAuthCommand.Execute());
                // The visitor id arrives after the command returns, so it is polled rather than
                // read at once.
                await PhoneApp.Until(() => App.UserProfile.VisitorId.HasValue);
                await phone.SettledAsync();
            }
            // The update check and its processing go through the app's own services against the
            // local server, so the guide is stored as an update would store it.
            var updates = await Resolve<IHttpService>().UpdateCheckWrapper(null, guideId, 0);
            var guides = Resolve<IGuideUpdateService>();
            await guides.ProcessGuideUpdateResponse(updates);
            // Runs on the main thread, as picking the guide in the list would.
            await Device.InvokeOnMainThreadAsync(() => guides.LoadPackage(guideId, packageId));
            // Both conditions are needed: when a phone is reused, a ContentListPage from the
            // earlier guide may already be showing, and only the package id tells the new guide
            // has been loaded.
            await PhoneApp.Until(() => phone.Showing is ContentListPage && App.UserProfile.CurrentPackageId == packageId);
            // Downloads started by the open must finish first, so tests that delete files or count
            // download rows afterwards do not race them.
            await ((AndroidDownloadTaskManager)Resolve<IDownloadTaskManager>()).WhenIdle();
            return phone;
        }

        /// <summary>
        /// Resolves from whatever container ContainerLocator holds at the time of the call.
        /// </summary>
        static T Resolve<T>() => ContainerLocator.Container.Resolve<T>();

        /// <summary>
        /// Content is the JSON of the anonymous object, ShortCode defaults to "DEMO", and Summary
        /// defaults to type and action joined by a space: Event("GR", "AD", x) gets the summary "GR
        /// AD".
        /// </summary>
        static EventMessage Event(string type, string action, object content, string shortCode = "DEMO", string summary = null) => new EventMessage
        {
            Id = Interlocked.Increment(ref nextEventId), Created = DateTimeOffset.UtcNow, ShortCode = shortCode, MessageType = type,
            MessageAction = action, Summary = summary ?? type + " " + action, Content = JsonConvert.SerializeObject(content)
        };

        /// <summary>Delivers a data push the way Firebase does: the SNS message JSON under "message".</summary>
        static void Push(EventMessage message) => new MyFirebaseMessagingService().OnMessageReceived(
            new RemoteMessage("msg-" + message.Id, new Dictionary<string, string> { { "message", JsonConvert.SerializeObject(message) } }));

        /// <summary>
        /// A pushed event is stored, applied to its table, and its id recorded as the highest seen
        /// for its short code and message type.
        /// </summary>
        [Fact]
        public async Task PushedEventsAreStoredAppliedAndCounted()
        {
            await OpenGuideAsync();

            var grade = Event("GR", "AD", new { Id = 77, Name = "Registrar" });
            Push(grade);
            await PhoneApp.Until(() => new DataContext().Events.Find(grade.Id) != null);
            await PhoneApp.Until(() => new DataContext().Grades.Find(77) != null);
            Assert.Equal(grade.Id, App.MaxEvents["DEMO"]["GR"]);
            // The recorded maximum is persisted as JSON in preferences: for an event id of 1001
            // the stored text contains "GR":1001.
            Assert.Contains($"\"GR\":{grade.Id}", Xamarin.Essentials.Preferences.Get("maxEvents", ""));

            // Same grade id 77 with action RM removes the row that the AD event added.
            var removal = Event("GR", "RM", new { Id = 77, Name = "Registrar" });
            Push(removal);
            await PhoneApp.Until(() => new DataContext().Grades.Find(77) == null);

            // The Guid makes the summary unique, so matching it among shown dialogs cannot pick up
            // a dialog left by an earlier test.
            var broadcast = Event("BR", "PB", new { }, summary: "Service notice " + Guid.NewGuid());
            Push(broadcast);
            await PhoneApp.Until(() => AlertDialog.Shown.Any(d => d.Message == broadcast.Summary));
        }

        [Fact]
        public async Task PushedFileEventsAreDownloaded()
        {
            var phone = await OpenGuideAsync();
            var coreFile = Path.Combine(phone.AppData, "global", "guide.css");
            var orgFile = Path.Combine(phone.AppData, "UserImages", "DEMO", "extra.png");
            // The files may already exist from the guide's own downloads, and File.Delete does not
            // throw when a file is missing, so deleting them first makes their reappearance prove
            // the pushes did it.
            File.Delete(coreFile);
            File.Delete(orgFile);

            // A core file event uses the short code "_" and a Url naming the file itself.
            Push(Event("CF", "UP", new { Filename = "global/guide.css", Url = LocalServer.Url + "files/corefiles/global/guide.css" }, "_"));
            // The organisation file's Url names only a folder, and the test expects the file under
            // UserImages/DEMO with the name given in Filename.
            Push(Event("MF", "AD", new { Filename = "extra.png", Url = LocalServer.Url + "files/DEMO/userimages/" }));

            await PhoneApp.Until(() => File.Exists(coreFile) && File.Exists(orgFile));
        }

        [Fact]
        public async Task GuideUpdateEventUpdatesTheGuideAndTellsTheUser()
        {
            var phone = await OpenGuideAsync();
            var chart = Path.Combine(phone.AppData, "UserImages", "DEMO", "chart.png");
            int downloads;
            using (var db = new DataContext())
            {
                // An older version and no rows make the update's effect visible: the asserts below
                // expect version "3" and rows back.
                db.Packages.Find(2000).Version = "2";
                db.PackageRows.RemoveRange(db.PackageRows.Where(r => r.PackageId == 2000));
                // The organisation's image zip ended failed, as the downloader leaves it after its last attempt.
                db.FileDownloads.Single(d => d.Shortcode == "DEMO" && d.SourceUrl.EndsWith(".zip")).IsFailed = true;
                db.SaveChanges();
                downloads = db.FileDownloads.Count();
            }
            File.Delete(chart);

            // Only alerts shown after this count are searched, since PlatformDialogs.Alerts keeps
            // every alert of the run.
            var alerts = PlatformDialogs.Alerts.Count;
            Push(Event("GU", "PB", new { GuideId = 1000, PackageId = 2000 }));

            await PhoneApp.Until(() => PlatformDialogs.Alerts.Skip(alerts).Any(a => a.Title == AppResources.GuidelinesUpdated));
            using (var db = new DataContext())
            {
                Assert.Equal("3", db.Packages.Find(2000).Version);
                Assert.NotEmpty(db.PackageRows.Where(r => r.PackageId == 2000));
                // The check sent the organisation's MF id too, so its image event, already applied, is not fetched again.
                Assert.Equal(downloads, db.FileDownloads.Count());
            }
            await PhoneApp.Until(() => phone.Showing is ContentListPage);
            // chart.png was deleted above, so waiting for it shows the organisation images came
            // back after the update.
            await PhoneApp.Until(() => File.Exists(chart));
        }

        [Fact]
        public async Task PushesAreStoredAfterTheGuideReloads()
        {
            // The second open reloads the guide on the same app; pushes must still be applied
            // after that.
            var phone = await OpenGuideAsync();
            await OpenGuideAsync(phone);

            Push(Event("GR", "AD", new { Id = 78, Name = "Consultant" }));
            await PhoneApp.Until(() => new DataContext().Grades.Find(78) != null);
        }

        [Fact]
        public async Task GuideUpdateEventForAGuideOnlyListedIsIgnored()
        {
            // As on a fresh start, LoginSuccessPage lists the guides (an earlier app in this process left its list).
            App.ActiveGuides = new ActiveGuidesResponse { PublisherSites = new List<ActiveSiteModel>() };
            await OpenGuideAsync();
            // Package 2002 is listed but not downloaded before the push.
            Assert.False(new DataContext().Packages.Find(2002).IsDownloaded);

            var update = Event("GU", "PB", new { GuideId = 1002, PackageId = 2002 }, "NFH");
            Push(update);

            // The recorded event id shows the push was handled, so the assert after it cannot pass
            // just because handling had not yet happened. Both lookups tolerate a missing entry,
            // since NFH may have none yet.
            await PhoneApp.Until(() => App.MaxEvents.GetValueOrDefault("NFH")?.GetValueOrDefault("GU") == update.Id);
            Assert.False(new DataContext().Packages.Find(2002).IsDownloaded);
        }

        [Fact]
        public async Task GuideUpdateEventKeepsAnInactiveGuideInactive()
        {
            await OpenGuideAsync();
            using (var db = new DataContext())
            {
                var package = db.Packages.Find(2001);
                package.IsActive = false;
                package.Version = "0";
                db.SaveChanges();
            }

            var update = Event("GU", "PB", new { GuideId = 1001, PackageId = 2001 });
            Push(update);

            // As above, waiting for the recorded id makes sure the update was handled before
            // checking the package.
            await PhoneApp.Until(() => App.MaxEvents["DEMO"].GetValueOrDefault("GU") == update.Id);
            var updated = new DataContext().Packages.Find(2001);
            // The update raises the version from "0" to "1" but leaves the package inactive.
            Assert.Equal("1", updated.Version);
            Assert.False(updated.IsActive);
        }

        [Fact]
        public async Task NotificationsShowAsDialogInForegroundAndAsNotificationInBackground()
        {
            var phone = await OpenGuideAsync();
            // The notification channel exists once the app has started and a guide is open.
            Assert.True(NotificationManager.Channels.ContainsKey("combinedapp_notification_channel"));

            var body = "Foreground " + Guid.NewGuid();
            // A notification payload with no data, delivered while the activity is in the
            // foreground, is expected to show as a dialog rather than a posted notification.
            new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage("n1", null, new RemoteMessage.Notification("MicroGuide", body)));
            await PhoneApp.Until(() => AlertDialog.Shown.Any(d => d.Message == body));

            phone.Instrumentation.CallActivityOnPause(phone.Activity);
            // The hosting activity's OnStop sends the app Sleep, after which App.IsInForeground is
            // false and pushes are posted as notifications.
            phone.Instrumentation.CallActivityOnStop(phone.Activity);
            Assert.False(App.IsInForeground);

            var update = Event("GU", "PB", new { GuideId = 1000, PackageId = 2000 }, summary: "Guide updated " + Guid.NewGuid());
            Push(update);
            // A guide update for a guide this device lacks posts nothing.
            var unknown = Event("GU", "PB", new { GuideId = 4242, PackageId = 1 }, summary: "Unknown guide " + Guid.NewGuid());
            Push(unknown);
            await PhoneApp.Until(() => NotificationManager.Posted.Any(p => p.Notification.ContentText == update.Summary));
            // Last is taken in case several notifications share the summary; the Guid in the
            // summary keeps it unique to this test.
            var posted = NotificationManager.Posted.Last(p => p.Notification.ContentText == update.Summary).Notification;
            Assert.Equal("combinedapp_notification_channel", posted.ChannelId);
            Assert.DoesNotContain(NotificationManager.Posted, p => p.Notification.ContentText == unknown.Summary);

            // Tapping it starts the app with the message as extras: "NotificationLaunch" records a metric.
            await PhoneApp.StartAsync(phone.AppData, launchIntent: posted.ContentIntent.Intent);
            // The new app runs in the same data folder, so the metric is looked for in the
            // database both apps use.
            await PhoneApp.Until(() => new DataContext().Metrics.Any(m => m.MetricTypeId == (int)MetricType.NotificationLaunch));
        }

        [Fact]
        public async Task DeviceTokenSubscribesToCoreAndOrganisationTopicsAndLeavesTheOldOne()
        {
            var phone = await OpenGuideAsync();
            // Topic subscription needs both the device token and the endpoint ARN, so the test
            // waits for both.
            await PhoneApp.Until(() => App.DeviceToken != null && App.EndpointArn != null);

            // The endpoint's topics on the server, once they hold what is wanted (or after 10 s).
            async Task<List<string>> TopicsAsync(Func<List<string>, bool> wanted)
            {
                List<string> topics = null;
                // Polls up to 100 times with 100 ms between reads, the first read having no delay
                // before it. When the wanted state never comes, it returns the last list read so
                // the asserts below report the actual topics.
                for (var i = 0; i < 100 && (topics == null || !wanted(topics)); i++, await Task.Delay(100))
                    topics = JArray.Parse(await LocalServer.GetAsync("sns/subscriptions"))
                        .Where(s => (string)s["Endpoint"] == App.EndpointArn).Select(s => (string)s["TopicArn"]).ToList();
                return topics;
            }

            // The core topic and the organisation topic of the open guide are both expected on the
            // endpoint.
            var demo = Constants.GetMoTopicArn("DEMO");
            var nfh = Constants.GetMoTopicArn("NFH");
            var topics = await TopicsAsync(t => t.Contains(demo));
            Assert.Contains(Constants.GetCoreTopicArn(), topics);
            Assert.Contains(demo, topics);

            await OpenGuideAsync(phone, 1002, 2002);
            // Switching to guide 1002 (short code NFH) must add NFH's topic and drop DEMO's, so
            // the wait asks for both at once.
            topics = await TopicsAsync(t => t.Contains(nfh) && !t.Contains(demo));
            Assert.Contains(nfh, topics);
            Assert.DoesNotContain(demo, topics);

            // A renewed token from Firebase replaces App.DeviceToken.
            new MyFirebaseMessagingService().OnNewToken("fcm-renewed");
            await PhoneApp.Until(() => App.DeviceToken == "fcm-renewed");
        }

        [Fact]
        public async Task MetricsWorkerSendsStoredMetricsAndRemovesThem()
        {
            await OpenGuideAsync();
            // Opening the guide leaves metrics stored for the worker to send.
            using (var db = new DataContext())
                Assert.NotEmpty(db.Metrics);

            // The period of the work MainActivity scheduled comes round: WorkManager runs it by itself.
            var workManager = WorkManager.GetInstance(Xamarin.Essentials.Platform.AppContext);
            // Marks the period of the unique work named "Metrics" as elapsed so WorkManager runs
            // it without the test calling the worker.
            workManager.SetPeriodDelayMet(workManager.UniqueWork["Metrics"].Id);

            // A new DataContext on each poll reads the current table rather than cached entities.
            await PhoneApp.Until(() => { using var db = new DataContext(); return !db.Metrics.Any(); });
            // Tests run one at a time, so the last batch the server recorded is the one this
            // worker sent.
            var batch = JArray.Parse(await LocalServer.GetAsync("api/Metrics/Recorded")).Last();
            Assert.Equal("DEMO", (string)batch["Shortcode"]);
            Assert.Contains(batch["Metrics"], m => (string)m["AttributeValues"]["VisitorId"] == App.UserProfile.VisitorId.ToString());
        }

        [Fact]
        public async Task LogFileGetsLinesAndUnhandledExceptionsAndSentryStarts()
        {
            var phone = await PhoneApp.StartAsync();
            var log = Path.Combine(phone.AppData, "nlog.log");
            // Sentry's environment comes from Constants.BuildAgent once the app has started.
            Assert.Equal(Constants.BuildAgent, Sentry.SentryXamarin.Options.Environment);

            // An exception escaping an Android callback is offered to the app's handler first.
            var callback = (OidcCallbackActivity)phone.Instrumentation.NewActivity(typeof(OidcCallbackActivity), new Android.Content.Intent(Android.Content.Intent.ActionView));
            // The callback activity gets an ACTION_VIEW intent without data, and its OnCreate
            // throws. The exception still reaches the caller after the app's handler has logged
            // it.
            Assert.ThrowsAny<Exception>(() => phone.Instrumentation.CallActivityOnCreate(callback, null));

            // The log line is written after the throw, so it is polled.
            await PhoneApp.Until(() => File.Exists(log) && ReadShared(log).Contains("Unhandled exception"));
            Assert.Contains("Start page", ReadShared(log));
        }

        static string ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing; opening it with write sharing denied would fail with an IOException.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public async Task AGuideOpenedAgainLeavesOnlyItsNewMenuToHandleTheScreenTurning()
        {
            var phone = await OpenGuideAsync();
            // The view model of the first guide's root page, kept to check that it lets go of its
            // handler.
            var replaced = phone.Activity.ShownPage.BindingContext;
            await OpenGuideAsync(phone);
            Assert.NotSame(replaced, phone.Activity.ShownPage.BindingContext);

            // The field-like event MainDisplayInfoChanged keeps its handlers in a private static
            // field of the same name. Reading the delegate's invocation list gives the objects
            // still subscribed.
            var handlers = ((Delegate)typeof(Xamarin.Essentials.DeviceDisplay).GetField(nameof(Xamarin.Essentials.DeviceDisplay.MainDisplayInfoChanged),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).GetInvocationList().Select(h => h.Target);
            Assert.Contains(phone.Activity.ShownPage.BindingContext, handlers);
            // The replaced view model must have unsubscribed, so only the new menu reacts to the
            // display turning.
            Assert.DoesNotContain(replaced, handlers);
        }

        [Fact]
        public async Task BackAtATabsRootOpensTheDrawer()
        {
            var phone = await OpenGuideAsync();
            // The shown page of an open guide is a MasterDetailPage with its drawer closed.
            var root = (Xamarin.Forms.MasterDetailPage)phone.Activity.ShownPage;
            Assert.False(root.IsPresented);

            // The activity first offers back to the shown page. The page handles it by opening the
            // drawer, so the activity does not finish.
            phone.Instrumentation.RunOnMainSync(phone.Activity.OnBackPressed);

            Assert.True(root.IsPresented);
            Assert.False(phone.Activity.IsFinishing);
        }

        [Fact]
        public async Task SignOutRedirectReachesTheApp()
        {
            var phone = await PhoneApp.StartAsync();
            var redirect = new Android.Content.Intent(Android.Content.Intent.ActionView,
                Android.Net.Uri.Parse("com.googleusercontent.apps.YOUR_GOOGLE_CLIENT_ID:" + Constants.CognitoLogoutUrlDataPath));
            var callback = (OidcCallbackActivity)phone.Instrumentation.NewActivity(typeof(OidcCallbackActivity), redirect);

            // With the logout redirect, OnCreate finishes the callback activity and starts
            // MainActivity.
            phone.Instrumentation.CallActivityOnCreate(callback, null);

            Assert.True(callback.IsFinishing);
            // Instrumentation.StartedActivities records started intents in order, so its last
            // entry is the one this callback started.
            Assert.Equal(typeof(MainActivity), Instrumentation.StartedActivities.Last().Component);
            // Logging out is done asynchronously, so the user state is polled.
            await PhoneApp.Until(() => App.UserProfile.UserState == UserState.LoggedOut);
        }
    }
}
