/*
 * Exercises the app's HTTP service and database, resolved from the container that
 * PhoneApp.StartAsync sets up, against the local server. Each test starts the app first, because
 * Use and the resolves go through ContainerLocator.Container, which the start fills. The tests
 * cover three things: the update check's rows for one package, how the active-guides refresh
 * writes sites and packages to the local database, and how many calls WaitAndRetry makes before a
 * success.
 */
using CombinedApp.ApiClient;
using CombinedApp.ApiClient.Polly;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Services;
using Microsoft.EntityFrameworkCore;
using Prism.Ioc;
using Xunit;

namespace CombinedApp.Tests
{
    /// <summary>
    /// The API client and the database as App registers them, against the local server.
    /// </summary>
    public class ServerApiTests
    {
        /// <summary>Uses a service resolved the way App registered it, in a scope of its own.</summary>
        static async Task Use<T>(Func<T, Task> use)
        {
            // The scope is disposed only after the awaited delegate has finished, so the resolved
            // service stays usable for the whole delegate.
            using var scope = ContainerLocator.Container.CreateScope();
            await use(scope.Resolve<T>());
        }

        [Fact]
        public async Task UpdateCheckForAGuideYieldsItsRows()
        {
            await PhoneApp.StartAsync();
            await Use<IHttpService>(async http =>
            {
                var updates = await http.UpdateCheckWrapper("DEMO", 1000, 2000);
                // The server must answer with exactly one update, for package 2000; the Single
                // call below relies on that.
                Assert.Equal(new[] { 2000 }, updates.Select(u => u.PackageId));
                var update = updates.Single();
                Assert.Contains(update.PackageRows, r => r.IsDrug && r.Title == "Amoxicillin");
                Assert.Contains(update.PackageRows, r => r.ParentId == null && !r.IsDrug);
            });
        }

        [Fact]
        public async Task RefreshActiveGuidesStoresTheServersSites()
        {
            await PhoneApp.StartAsync();
            // With an empty site list here, the check after the refresh can only pass on sites the
            // refresh itself put into App.ActiveGuides.
            App.ActiveGuides = new ActiveGuidesResponse { PublisherSites = new List<ActiveSiteModel>() };
            using (var stored = new DataContext())
            {
                // The package is saved in its own context before the refresh, so the refresh finds
                // it in the database.
                stored.Packages.Add(new PackageModel { PackageId = 2000, GuideId = 1000, IsDownloaded = true, IsActive = true });
                stored.SaveChanges();
            }

            await Use<IHttpService>(async http => Assert.True(await http.RefreshActiveGuidesAsync()));

            using var db = new DataContext();
            // Both sides are sorted id lists, so the stored sites must match the refreshed ones in
            // count and ids, whatever their order.
            Assert.Equal(App.ActiveGuides.PublisherSites.Select(s => s.Id).OrderBy(i => i), db.ActiveSites.Select(s => s.Id).OrderBy(i => i).ToList());
            Assert.Contains(10, db.ActiveSites.Select(s => s.Id));
            // Include loads the AppSite navigation so that its Id can be read in the predicate.
            Assert.Contains(db.Packages.Include(p => p.AppSite), p => p.PackageId == 2001 && p.AppSite.Id == 10);
            // A guide already on the device keeps its local state.
            Assert.Contains(db.Packages, p => p.PackageId == 2000 && p.IsDownloaded && p.IsActive);
        }

        [Fact]
        public async Task WaitAndRetryRetriesAFailingCall()
        {
            await PhoneApp.StartAsync();
            var calls = 0;
            // The delegate fails twice with HttpRequestException and succeeds on the third call;
            // the zero delay per attempt keeps the retries immediate.
            var answer = await ContainerLocator.Container.Resolve<INetworkService>().WaitAndRetry(async () =>
            {
                await Task.Yield();
                if (++calls < 3) throw new HttpRequestException("unreachable");
                return "answer";
            }, i => TimeSpan.Zero);

            // Three calls means two retries before the answer came back.
            Assert.Equal(("answer", 3), (answer, calls));
        }
    }
}
