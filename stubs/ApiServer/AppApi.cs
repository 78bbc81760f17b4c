// Stand-in for the app's REST API (AppClient/MetricsClient routes api/App/* and api/Metrics/*) and the partner link API, answering from the sample data.
using System.Collections.Concurrent;
using System.Text.Json;

namespace ApiServer
{
    public class DistanceQueryRequest
    {
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public int DistanceInMiles { get; set; }
    }

    public class MigrationRequest
    {
        public string TrustShortCode { get; set; }
        public string GuideCode { get; set; }
    }

    public class UpdateRequest
    {
        public int GuideId { get; set; }
        public int PackageId { get; set; }
        public Dictionary<string, int> MaxEvents { get; set; }
    }

    public class ProfileRequest
    {
        public Guid UniqueId { get; set; }
        public string KeyValuePairs { get; set; }
        public Guid SyncId { get; set; }
        public bool? IsSyncRequired { get; set; }
    }

    public class CheckPinRequest
    {
        public int? PackageId { get; set; }
        public int? GuideId { get; set; }
        public int? SiteId { get; set; }
        public string PinCode { get; set; }
    }

    public static class AppApi
    {
        public static readonly ConcurrentDictionary<Guid, ProfileRequest> Profiles = new ConcurrentDictionary<Guid, ProfileRequest>();
        public static readonly ConcurrentQueue<object> Metrics = new ConcurrentQueue<object>();

        public static void Map(WebApplication app, SampleData data, SnsService sns)
        {
            app.MapGet("api/App/ActiveGuides", () => Results.Json(new
            {
                PublisherSites = data.Sites.Where(s => data.GuidesOf(s).Any())
                    .OrderBy(s => data.Org(s).Name).Select(data.ActiveSiteModel).ToList()
            }));

            // A site master key gives that site; an organisation master key gives its first site with every guide of the organisation.
            app.MapGet("api/App/GetGuidesBySiteMasterKey", (string masterkey) =>
            {
                var site = data.Sites.FirstOrDefault(s => s.MasterKey == masterkey);
                var guides = site == null ? new List<GuideData>() : data.GuidesOf(site).ToList();
                if (site == null)
                {
                    site = data.Sites.FirstOrDefault(s => s.OrgMasterKey == masterkey);
                    guides = data.Guides.Where(g => data.Site(g).OrgMasterKey == masterkey).ToList();
                }
                return site == null
                    ? Results.NotFound()
                    : Results.Json(new { SelectedSite = data.SiteModel(site), Guides = guides.Select(data.PackageModel).ToList() });
            });

            app.MapGet("api/App/SearchSites", (string query) => Results.Json(new
            {
                Query = query,
                Sites = data.Sites.Where(s => !string.IsNullOrWhiteSpace(query)
                                              && (s.Name.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase)
                                                  || data.Org(s).Name.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(s => s.Name).Select(s => data.SiteModel(s)).ToList()
            }));

            app.MapPost("api/App/NearSites", (DistanceQueryRequest request) =>
            {
                var near = data.Sites.Where(s => s.Latitude.HasValue && s.Longitude.HasValue)
                    .Select(s => (Site: s, Miles: SampleData.Miles(request.Lat, request.Lng, s.Latitude.Value, s.Longitude.Value)))
                    .Where(x => request.DistanceInMiles <= 0 || x.Miles <= request.DistanceInMiles)
                    .OrderBy(x => x.Miles)
                    .Select(x => data.SiteModel(x.Site, Math.Round(x.Miles, 1)));
                if (request.PageSize > 0)
                {
                    near = near.Skip(Math.Max(request.PageNumber - 1, 0) * request.PageSize).Take(request.PageSize);
                }
                return Results.Json(new { Query = $"{request.Lat},{request.Lng}", Sites = near.ToList() });
            });

            // Legacy trust short code -> organisation, legacy guide code -> its guides; one answer per trust that matched.
            app.MapPost("api/App/CmsMigration", (HttpRequest http, List<MigrationRequest> requests) =>
            {
                var responses = new List<object>();
                foreach (var trust in requests.GroupBy(r => r.TrustShortCode, StringComparer.OrdinalIgnoreCase))
                {
                    var org = data.Organisations.FirstOrDefault(o => string.Equals(o.LegacyTrustCode, trust.Key, StringComparison.OrdinalIgnoreCase));
                    var codes = trust.Select(t => t.GuideCode).ToList();
                    var guides = org == null ? new List<GuideData>() : data.Guides
                        .Where(g => data.Site(g).OrgMasterKey == org.OrgMasterKey && codes.Contains(g.LegacyGuideCode, StringComparer.OrdinalIgnoreCase)).ToList();
                    if (guides.Count == 0) continue;
                    responses.Add(new
                    {
                        TrustShortCode = trust.Key,
                        data.Site(guides[0]).MasterKey,
                        ResponseDownloadUrl = FileHost.UpdateUrl(http, guides.Select(g => g.PackageId), null),
                        ActiveGuideIds = guides.Select(g => g.GuideId).ToList()
                    });
                }
                return Results.Json(new { MigrationResponses = responses });
            });

            app.MapPost("api/App/UpdateCheck", (HttpRequest http, UpdateRequest request) =>
            {
                var guide = data.Guides.FirstOrDefault(g => g.GuideId == request.GuideId);
                // A first download (PackageId 0) answers every guide of the guide's organisation; the app marks the ones chosen active.
                return guide == null
                    ? Results.NotFound()
                    : Results.Json(new { ResponseDownloadUrl = FileHost.UpdateUrl(http, data.Guides.Where(g => g == guide || request.PackageId == 0
                        && data.Site(g).OrgMasterKey == data.Site(guide).OrgMasterKey).Select(g => g.PackageId), request.MaxEvents) });
            });

            app.MapPost("api/App/SaveProfile", (ProfileRequest profile) =>
            {
                Profiles[profile.UniqueId] = profile;
                return Results.Ok();
            });
            // Test read-back of a saved profile.
            app.MapGet("api/App/Profile", (Guid uniqueId) => Profiles.TryGetValue(uniqueId, out var p) ? Results.Json(p) : Results.NotFound());

            app.MapGet("api/App/GetSitesByRegionAndLevelOfCare", (string masterKey, int region, int levelOfCare) => Results.Json(
                data.Sites.Where(s => s.OrgMasterKey == masterKey && s.RegionId == region && s.LevelOfCareId == levelOfCare)
                    .Select(s => new
                    {
                        SiteId = s.Id,
                        SiteName = s.Name,
                        OrgName = data.Org(s).Name,
                        s.OrgMasterKey,
                        s.MasterKey,
                        s.CentreId,
                        data.Org(s).ShortCode,
                        s.RegionId,
                        s.LevelOfCareId
                    }).ToList()));

            app.MapPost("api/App/CheckPin", (CheckPinRequest request) =>
            {
                var guide = data.Guides.FirstOrDefault(g => request.PackageId.HasValue ? g.PackageId == request.PackageId : g.GuideId == request.GuideId);
                return Results.Json(guide?.Pin != null && guide.Pin == request.PinCode?.Trim());
            });

            // Clears what clients have sent: saved profiles, received metrics and SNS endpoints/subscriptions.
            app.MapGet("api/App/Reset", () =>
            {
                var answer = new { ProfilesCleared = Profiles.Count, MetricsCleared = Metrics.Count, SubscriptionsCleared = sns.Clear() };
                Profiles.Clear();
                Metrics.Clear();
                return Results.Json(answer);
            });

            app.MapPost("api/Metrics/RecordMetrics", (string shortcode, JsonElement metrics) =>
            {
                if (metrics.ValueKind != JsonValueKind.Array) return Results.BadRequest();
                Metrics.Enqueue(new { Shortcode = shortcode, Received = DateTime.UtcNow, Metrics = metrics });
                return Results.Ok();
            });
            // Test read-back of every metrics batch received, oldest first.
            app.MapGet("api/Metrics/Recorded", () => Results.Json(Metrics.ToArray()));

            app.MapPost("partner/link/{shortcode}", (string shortcode) =>
                data.PartnerLinks.TryGetValue(shortcode, out var link) ? Results.Json(new { link }) : Results.Json(new { }));
        }
    }
}
