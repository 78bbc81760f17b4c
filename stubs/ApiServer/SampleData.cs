// Stand-in for the guide publisher's database: organisations, sites, guides, events and package rows read from Data/, shaped as the app API's models.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer
{
    public class OrganisationData
    {
        public string Name { get; set; }
        public string OrgMasterKey { get; set; }
        public string ShortCode { get; set; }
        public string LegacyTrustCode { get; set; }
    }

    public class SiteData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string OrgMasterKey { get; set; }
        public string MasterKey { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string MedicalDevicePin { get; set; }
        public int? CentreId { get; set; }
        public int? RegionId { get; set; }
        public int? LevelOfCareId { get; set; }
    }

    public class GuideData
    {
        public int GuideId { get; set; }
        public int PackageId { get; set; }
        public string SiteMasterKey { get; set; }
        public string SectorName { get; set; }
        public string Version { get; set; }
        public DateTime LastPublished { get; set; }
        public string Pin { get; set; }
        public int AppNameEnum { get; set; }
        public List<string> Calculators { get; set; } = new List<string>();
        public bool HasDrugList { get; set; }
        public string LegacyGuideCode { get; set; }
        public string Disclaimer { get; set; }
    }

    public class EventData
    {
        public int Id { get; set; }
        public DateTime Created { get; set; }
        public string ShortCode { get; set; }
        public string MessageType { get; set; }
        public string MessageAction { get; set; }
        public string Summary { get; set; }
        public string Content { get; set; }
    }

    public class SampleData
    {
        public List<OrganisationData> Organisations { get; set; } = new List<OrganisationData>();
        public List<SiteData> Sites { get; set; } = new List<SiteData>();
        public List<GuideData> Guides { get; set; } = new List<GuideData>();
        public List<EventData> Events { get; set; } = new List<EventData>();
        public Dictionary<string, string> PartnerLinks { get; set; } = new Dictionary<string, string>();

        public string DataDirectory { get; private set; }

        public static SampleData Load(string dataDirectory)
        {
            var data = JsonSerializer.Deserialize<SampleData>(File.ReadAllText(Path.Combine(dataDirectory, "data.json")));
            data.DataDirectory = dataDirectory;
            return data;
        }

        public OrganisationData Org(SiteData site) => Organisations.First(o => o.OrgMasterKey == site.OrgMasterKey);

        public SiteData Site(GuideData guide) => Sites.First(s => s.MasterKey == guide.SiteMasterKey);

        public IEnumerable<GuideData> GuidesOf(SiteData site) => Guides.Where(g => g.SiteMasterKey == site.MasterKey);

        /// <summary>AppSiteModel.</summary>
        public object SiteModel(SiteData site, double? distance = null) => new
        {
            site.Id,
            site.Name,
            OrganisationName = Org(site).Name,
            OrganisationMasterKey = site.OrgMasterKey,
            site.MasterKey,
            IsActive = GuidesOf(site).Any(),
            site.Latitude,
            site.Longitude,
            site.MedicalDevicePin,
            DistanceFromCurrentLocation = distance
        };

        /// <summary>PackageModel for the guide's current package.</summary>
        public object PackageModel(GuideData guide) => new
        {
            guide.PackageId,
            guide.GuideId,
            guide.SectorName,
            OrganisationShortCode = Org(Site(guide)).ShortCode,
            guide.Version,
            guide.LastPublished,
            IsSecureGuide = guide.Pin != null,
            guide.AppNameEnum,
            guide.Calculators,
            guide.HasDrugList,
            HasCalculators = guide.Calculators.Count > 0,
            guide.Disclaimer,
            AppSite = SiteModel(Site(guide))
        };

        /// <summary>ActiveSiteModel: a site that publishes guides.</summary>
        public object ActiveSiteModel(SiteData site) => new
        {
            site.Id,
            site.Name,
            OrganisationName = Org(site).Name,
            site.MasterKey,
            site.OrgMasterKey,
            Guides = GuidesOf(site).Select(PackageModel).ToList(),
            FormattedGuides = string.Join(", ", GuidesOf(site).Select(g => g.SectorName))
        };

        /// <summary>
        /// UpdateResponse for one package: the package fields, its organisation's image zip, its rows, and the events
        /// for its organisation and the core ("_") whose Id is above the caller's highest id for that message type.
        /// </summary>
        public object UpdateResponse(GuideData guide, IDictionary<string, int> maxEvents)
        {
            var shortCode = Org(Site(guide)).ShortCode;
            var rows = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDirectory, "packages", guide.PackageId + ".json")));
            return new
            {
                guide.GuideId,
                guide.PackageId,
                ShortCode = shortCode,
                UserImagesZipFile = $"{{server}}files/{shortCode}/userimages.zip",
                NewEvents = Events.Where(e => (e.ShortCode == shortCode || e.ShortCode == "_")
                                              && e.Id > (maxEvents.TryGetValue(e.MessageType, out var max) ? max : 0))
                                  .OrderBy(e => e.Id).ToList(),
                PackageRows = rows,
                guide.SectorName,
                OrganisationShortCode = shortCode,
                guide.Version,
                guide.LastPublished,
                IsSecureGuide = guide.Pin != null,
                guide.AppNameEnum,
                guide.Calculators,
                guide.HasDrugList,
                HasCalculators = guide.Calculators.Count > 0,
                guide.Disclaimer,
                AppSite = SiteModel(Site(guide))
            };
        }

        /// <summary>Great-circle distance in miles.</summary>
        public static double Miles(double lat1, double lng1, double lat2, double lng2)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
            return 3958.8 * 2 * Math.Asin(Math.Sqrt(a));
        }
    }
}
