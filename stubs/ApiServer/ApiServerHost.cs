// Stand-in for the app's outside servers: builds the local web app (REST API, file host, partner link API, sign-in pages, SNS) on 127.0.0.1.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Amazon.CognitoIdentityProvider;

namespace ApiServer
{
    public static class ApiServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        public const string SeedUsername = "clinician@example.org";
        public const string SeedPassword = "Clinician1!";

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Builds the server. The address comes from --urls / ASPNETCORE_URLS, else COMBINEDAPP_SERVER, else <see cref="DefaultUrl"/>;
        /// the sample data from <paramref name="dataDirectory"/>, else Data/ beside the assembly.
        /// </summary>
        public static WebApplication Create(string[] args, string dataDirectory = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                var server = Environment.GetEnvironmentVariable("COMBINEDAPP_SERVER");
                builder.WebHost.UseUrls(string.IsNullOrEmpty(server) ? DefaultUrl : new Uri(server).GetLeftPart(UriPartial.Authority));
            }
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = Json.PropertyNamingPolicy;
                o.SerializerOptions.PropertyNameCaseInsensitive = true;
                o.SerializerOptions.DefaultIgnoreCondition = Json.DefaultIgnoreCondition;
                o.SerializerOptions.Encoder = Json.Encoder;
            });

            var data = SampleData.Load(dataDirectory ?? Path.Combine(AppContext.BaseDirectory, "Data"));
            var store = new CognitoLocalStore();
            store.SeedUser(SeedUsername, SeedPassword, new Dictionary<string, string>
            {
                ["email"] = SeedUsername,
                ["email_verified"] = "true",
                ["name"] = "Sam Clinician"
            });

            var app = builder.Build();
            var sns = new SnsService();
            AppApi.Map(app, data, sns);
            FileHost.Map(app, data);
            SignInPages.Map(app, store);
            sns.Map(app);
            return app;
        }

        /// <summary>This server's own address as the client reached it, with a trailing slash.</summary>
        public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

        /// <summary>JSON answer in which "{server}" in the sample data becomes this server's address.</summary>
        public static IResult JsonWithServer(HttpRequest request, object value) =>
            Results.Text(JsonSerializer.Serialize(value, Json).Replace("{server}", BaseUrl(request)), "application/json");
    }
}
