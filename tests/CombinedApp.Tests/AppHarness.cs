using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using CombinedApp.Droid;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CombinedApp.Tests
{
    /// <summary>
    /// The local server, started once per test run on 127.0.0.1 before anything reads Constants,
    /// with the settings that point the app and the AWS SDK at it.
    /// </summary>
    public static class LocalServer
    {
        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        static string Start()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = $"http://127.0.0.1:{port}/";
            Environment.SetEnvironmentVariable("COMBINEDAPP_SERVER", address);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", address + "sns");
            Environment.SetEnvironmentVariable("COMBINEDAPP_COGNITO_STORE",
                Path.Combine(Path.GetTempPath(), $"combinedapp-tests-{port}", "cognito.json"));
            var server = ApiServer.ApiServerHost.Create(new[] { "--urls", address.TrimEnd('/') });
            server.StartAsync().GetAwaiter().GetResult();
            return address;
        }

        public static async Task<string> GetAsync(string pathAndQuery)
        {
            using var client = new HttpClient();
            return await client.GetStringAsync(Url + pathAndQuery);
        }
    }

    /// <summary>
    /// Starts the app the way the example (and the phone) does: MainActivity's lifecycle on a fresh
    /// app data folder, then waits until the page showing settles.
    /// </summary>
    public sealed class PhoneApp
    {
        public MainActivity Activity { get; private set; }
        public Instrumentation Instrumentation { get; } = new Instrumentation();
        public string AppData { get; private set; }

        public static async Task<PhoneApp> StartAsync(string appData = null, Action<string> prepare = null, Intent launchIntent = null)
        {
            _ = LocalServer.Url;
            // Work the previous app still has going (downloads, async handlers) would otherwise land in this app's folder.
            if (Prism.Ioc.ContainerLocator.Container?.Resolve<CombinedApp.Interfaces.IDownloadTaskManager>() is CombinedApp.Droid.Services.AndroidDownloadTaskManager downloads)
            {
                await Task.WhenAny(downloads.WhenIdle(), Task.Delay(TimeSpan.FromSeconds(20)));
                await Task.Delay(1000);
            }
            var app = new PhoneApp { AppData = appData ?? Path.Combine(Path.GetTempPath(), "combinedapp-app-" + Guid.NewGuid().ToString("N")) };
            Directory.CreateDirectory(app.AppData);
            Environment.SetEnvironmentVariable("COMBINEDAPP_APPDATA", app.AppData);
            prepare?.Invoke(app.AppData);
            // Subscriptions of an earlier run's app and view models would otherwise hear this run's messages.
            app.Instrumentation.RunOnMainSync(() => typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null));
            var launch = launchIntent ?? new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            app.Activity = (MainActivity)app.Instrumentation.NewActivity(typeof(MainActivity), launch);
            app.Instrumentation.CallActivityOnCreate(app.Activity, new Bundle());
            app.Instrumentation.CallActivityOnStart(app.Activity);
            app.Instrumentation.CallActivityOnResume(app.Activity);
            await app.SettledAsync();
            return app;
        }

        /// <summary>The page a container shows: a navigation stack's top, a tab's current page, a drawer's detail.</summary>
        public static Page Leaf(Page page) => page switch
        {
            NavigationPage navigation => Leaf(navigation.CurrentPage),
            TabbedPage tabs => Leaf(tabs.CurrentPage),
            FlyoutPage flyout => Leaf(flyout.Detail),
            _ => page
        };

        public Page Showing => Leaf(Activity.ShownPage);

        /// <summary>Waits until the page showing has stayed the same for a short while.</summary>
        public async Task<Page> SettledAsync(int timeoutSeconds = 20)
        {
            Page page = null;
            var since = DateTime.UtcNow;
            var giveUp = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (DateTime.UtcNow < giveUp)
            {
                var current = Showing;
                if (current != page) { page = current; since = DateTime.UtcNow; }
                else if (page != null && DateTime.UtcNow - since >= TimeSpan.FromMilliseconds(600)) break;
                await Task.Delay(50);
            }
            return page;
        }

        /// <summary>Waits for a page of the given type to show and returns its view model.</summary>
        public async Task<TViewModel> WaitForAsync<TPage, TViewModel>(int timeoutSeconds = 20) where TPage : Page
        {
            var giveUp = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (DateTime.UtcNow < giveUp)
            {
                if (Showing is TPage page && page.BindingContext is TViewModel vm)
                    return vm;
                await Task.Delay(50);
            }
            throw new TimeoutException($"{typeof(TPage).Name} did not show; showing: {Showing?.GetType().Name}");
        }

        /// <summary>Waits until a condition holds (for work the app does in async void handlers).</summary>
        public static async Task Until(Func<bool> condition, int timeoutSeconds = 20)
        {
            var giveUp = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > giveUp) throw new TimeoutException("condition not met");
                await Task.Delay(50);
            }
        }
    }
}
