// Stand-in for Amazon SNS (Query protocol at POST sns): CreatePlatformEndpoint, Subscribe and Unsubscribe, with endpoints and subscriptions kept in memory.
using System.Security;

namespace ApiServer
{
    public class SnsEndpoint
    {
        public string EndpointArn { get; set; }
        public string PlatformApplicationArn { get; set; }
        public string Token { get; set; }
    }

    public class SnsSubscription
    {
        public string SubscriptionArn { get; set; }
        public string TopicArn { get; set; }
        public string Protocol { get; set; }
        public string Endpoint { get; set; }
    }

    public class SnsService
    {
        private const string Xmlns = "http://sns.amazonaws.com/doc/2010-03-31/";
        private readonly object _gate = new object();
        private readonly List<SnsEndpoint> _endpoints = new List<SnsEndpoint>();
        private readonly List<SnsSubscription> _subscriptions = new List<SnsSubscription>();

        public void Map(WebApplication app)
        {
            app.MapPost("sns", async (HttpRequest request) => Handle(await request.ReadFormAsync()));
            // Test read-back.
            app.MapGet("sns/subscriptions", () => { lock (_gate) return Results.Json(_subscriptions.ToList()); });
            app.MapGet("sns/endpoints", () => { lock (_gate) return Results.Json(_endpoints.ToList()); });
        }

        public int Clear()
        {
            lock (_gate)
            {
                var count = _subscriptions.Count;
                _subscriptions.Clear();
                _endpoints.Clear();
                return count;
            }
        }

        private IResult Handle(IFormCollection form)
        {
            string Value(string key) => string.IsNullOrEmpty(form[key]) ? null : form[key].ToString();
            var action = Value("Action");
            lock (_gate)
            {
                switch (action)
                {
                    case "CreatePlatformEndpoint":
                    {
                        // arn:aws:sns:<region>:<account>:app/<platform>/<name>
                        var appArn = Value("PlatformApplicationArn");
                        var parts = appArn?.Split(':');
                        // The platform application is not looked up, so any ARN of this shape gets
                        // an endpoint, whereas SNS answers NotFound for an application that does
                        // not exist.
                        if (parts == null || parts.Length != 6 || parts[0] != "arn" || !parts[5].StartsWith("app/"))
                            return Error(400, "InvalidParameter", "Invalid parameter: PlatformApplicationArn");
                        var token = Value("Token");
                        if (token == null)
                            return Error(400, "InvalidParameter", "Invalid parameter: Token");
                        var endpoint = _endpoints.FirstOrDefault(e => e.PlatformApplicationArn == appArn && e.Token == token);
                        if (endpoint == null)
                        {
                            endpoint = new SnsEndpoint
                            {
                                EndpointArn = $"{string.Join(':', parts.Take(5))}:endpoint/{parts[5]["app/".Length..]}/{Guid.NewGuid()}",
                                PlatformApplicationArn = appArn,
                                Token = token
                            };
                            _endpoints.Add(endpoint);
                        }
                        return Answer(action, $"<EndpointArn>{SecurityElement.Escape(endpoint.EndpointArn)}</EndpointArn>");
                    }
                    case "Subscribe":
                    {
                        var topicArn = Value("TopicArn");
                        var protocol = Value("Protocol");
                        var target = Value("Endpoint");
                        var parts = topicArn?.Split(':');
                        // The topic is not looked up and Protocol is not checked, whereas SNS
                        // rejects a missing topic with NotFound and an unsupported protocol with
                        // InvalidParameter.
                        if (parts == null || parts.Length != 6 || parts[0] != "arn" || parts[2] != "sns" || parts[5].Length == 0)
                            return Error(400, "InvalidParameter", "Invalid parameter: TopicArn");
                        if (protocol == "application" && _endpoints.All(e => e.EndpointArn != target))
                            return Error(400, "InvalidParameter", "Invalid parameter: Endpoint");
                        var subscription = _subscriptions.FirstOrDefault(s => s.TopicArn == topicArn && s.Protocol == protocol && s.Endpoint == target);
                        if (subscription == null)
                        {
                            // The subscription is confirmed at once for every protocol, whereas
                            // SNS answers pending confirmation for email, http and https endpoints
                            // until they confirm, unless ReturnSubscriptionArn is set.
                            subscription = new SnsSubscription { SubscriptionArn = $"{topicArn}:{Guid.NewGuid()}", TopicArn = topicArn, Protocol = protocol, Endpoint = target };
                            _subscriptions.Add(subscription);
                        }
                        return Answer(action, $"<SubscriptionArn>{SecurityElement.Escape(subscription.SubscriptionArn)}</SubscriptionArn>");
                    }
                    case "Unsubscribe":
                    {
                        var removed = _subscriptions.RemoveAll(s => s.SubscriptionArn == Value("SubscriptionArn"));
                        return removed == 0 ? Error(404, "NotFound", "Subscription does not exist") : Answer(action, null);
                    }
                    default:
                        return Error(400, "InvalidAction", $"The action {action} is not valid for this endpoint.");
                }
            }
        }

        private static IResult Answer(string action, string result)
        {
            var body = result == null ? "" : $"<{action}Result>{result}</{action}Result>";
            return Results.Content($"<{action}Response xmlns=\"{Xmlns}\">{body}<ResponseMetadata><RequestId>{Guid.NewGuid()}</RequestId></ResponseMetadata></{action}Response>", "text/xml");
        }

        private static IResult Error(int status, string code, string message)
        {
            return Results.Content($"<ErrorResponse xmlns=\"{Xmlns}\"><Error><Type>Sender</Type><Code>{code}</Code><Message>{SecurityElement.Escape(message)}</Message></Error><RequestId>{Guid.NewGuid()}</RequestId></ErrorResponse>", "text/xml", null, status);
        }
    }
}
