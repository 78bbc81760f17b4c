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
            using var scope = ContainerLocator.Container.CreateScope();
            await use(scope.Resolve<T>());
        }

        [Fact]
        public async Task SiteQueriesAreAnsweredFromTheRequest()
        {
            await PhoneApp.StartAsync();
            await Use<IHttpService>(async http =>
            {
                var search = await http.SearchSitesAsync("northfield");
                Assert.Equal(new[] { "Northfield Clinic", "Northfield General Hospital" }, search.Sites.Select(s => s.Name));

                // From Manchester the Northfield sites are nearer than the Demo ones.
                var near = await http.NearSitesAsync(new DistanceQueryRequestModel { Lat = 53.48, Lng = -2.24 });
                Assert.Equal(new[] { 20, 21, 10, 11 }, near.Sites.Select(s => s.Id));
                Assert.True(near.Sites.First().DistanceFromCurrentLocation < near.Sites.Last().DistanceFromCurrentLocation);

                Assert.Equal(new[] { 1000, 1001 }, (await http.GetGuidesBySiteMasterKeyAsync("MK-DEMO")).Guides.Select(g => g.GuideId).OrderBy(i => i));
                Assert.Null(await http.GetGuidesBySiteMasterKeyAsync("MK-UNKNOWN"));
            });
        }

        [Fact]
        public async Task UpdateCheckForAGuideYieldsItsRows()
        {
            await PhoneApp.StartAsync();
            await Use<IHttpService>(async http =>
            {
                var updates = await http.UpdateCheckWrapper("DEMO", 1000, 2000);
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
            App.ActiveGuides = new ActiveGuidesResponse { PublisherSites = new List<ActiveSiteModel>() };
            using (var stored = new DataContext())
            {
                stored.Packages.Add(new PackageModel { PackageId = 2000, GuideId = 1000, IsDownloaded = true, IsActive = true });
                stored.SaveChanges();
            }

            await Use<IHttpService>(async http => Assert.True(await http.RefreshActiveGuidesAsync()));

            using var db = new DataContext();
            Assert.Equal(App.ActiveGuides.PublisherSites.Select(s => s.Id).OrderBy(i => i), db.ActiveSites.Select(s => s.Id).OrderBy(i => i).ToList());
            Assert.Contains(10, db.ActiveSites.Select(s => s.Id));
            Assert.Contains(db.Packages.Include(p => p.AppSite), p => p.PackageId == 2001 && p.AppSite.Id == 10);
            // A guide already on the device keeps its local state.
            Assert.Contains(db.Packages, p => p.PackageId == 2000 && p.IsDownloaded && p.IsActive);
        }

        [Fact]
        public async Task MetricsAreSentThenDeletedLocally()
        {
            await PhoneApp.StartAsync();
            using (var db = new DataContext())
            {
                db.Packages.Add(new PackageModel { PackageId = 2000, GuideId = 1000, OrganisationShortCode = "DEMO", AppNameEnum = AppName.MG });
                db.SaveChanges();
            }
            App.UserProfile.CurrentPackageId = 2000;
            var objectId = Guid.NewGuid().ToString();

            await Use<IRecordMetric>(m => m.RecordMetric(MetricType.GuidelineView, objectId));
            using (var db = new DataContext())
                Assert.Contains(db.Metrics, m => m.ObjectId == objectId && m.ModelType == 2);

            await Use<IMetricsService>(async metrics => Assert.True(await metrics.SendMetricsToServer()));

            var recorded = await LocalServer.GetAsync("api/Metrics/Recorded");
            Assert.Contains($"\"Shortcode\":\"DEMO\"", recorded);
            Assert.Contains(objectId, recorded);
            using (var db = new DataContext())
                Assert.Empty(db.Metrics);
        }

        [Fact]
        public async Task AFreshAppDataFolderGetsEveryTable()
        {
            await PhoneApp.StartAsync();

            using var db = new DataContext();
            var tables = db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
            var sets = typeof(DataContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)).ToList();
            Assert.Equal(23, sets.Count);
            Assert.All(sets, p => Assert.Contains(db.Model.FindEntityType(p.PropertyType.GetGenericArguments()[0]).GetTableName(), tables));
        }

        [Fact]
        public async Task WaitAndRetryRetriesAFailingCall()
        {
            await PhoneApp.StartAsync();
            var calls = 0;
            var answer = await ContainerLocator.Container.Resolve<INetworkService>().WaitAndRetry(async () =>
            {
                await Task.Yield();
                if (++calls < 3) throw new HttpRequestException("unreachable");
                return "answer";
            }, i => TimeSpan.Zero);

            Assert.Equal(("answer", 3), (answer, calls));
        }
    }
}
