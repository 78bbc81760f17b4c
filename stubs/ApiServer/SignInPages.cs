// Stand-in for the Cognito hosted UI and OAuth endpoints: login (form or query), oauth2/token (authorization_code, refresh_token) and logout, over the shared local sign-in store.
using System.Net;
using Amazon.CognitoIdentityProvider;

namespace ApiServer
{
    public static class SignInPages
    {
        public static void Map(WebApplication app, CognitoLocalStore store)
        {
            // GET shows the form; with username and password (query or posted form) it signs in and redirects to redirect_uri?code=.
            app.MapMethods("login", new[] { "GET", "POST" }, async (HttpRequest request) =>
            {
                var values = request.HasFormContentType
                    ? (await request.ReadFormAsync()).Concat(request.Query).GroupBy(v => v.Key).ToDictionary(g => g.Key, g => g.First().Value.ToString())
                    : request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
                string Value(string key) => values.TryGetValue(key, out var v) && v.Length > 0 ? v : null;

                var clientId = Value("client_id");
                var redirectUri = Value("redirect_uri");
                if (clientId == null || redirectUri == null)
                {
                    return Results.BadRequest("client_id and redirect_uri are required");
                }
                var username = Value("username");
                if (username == null)
                {
                    return LoginForm(values, null);
                }
                var code = store.CreateCode(username, Value("password"), clientId, redirectUri);
                if (code == null)
                {
                    return LoginForm(values, "Incorrect username or password.");
                }
                var state = Value("state");
                return Results.Redirect($"{redirectUri}{(redirectUri.Contains('?') ? '&' : '?')}code={code}{(state == null ? "" : "&state=" + Uri.EscapeDataString(state))}");
            });

            app.MapPost("oauth2/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var clientId = string.IsNullOrEmpty(form["client_id"]) ? null : form["client_id"].ToString();
                CognitoTokenSet tokens;
                switch (form["grant_type"].ToString())
                {
                    case "authorization_code":
                        // The token request's redirect_uri is not read or compared here, while
                        // Cognito requires it for an authorization_code grant and checks it
                        // against the one used at login.
                        tokens = store.RedeemCode(form["code"], clientId);
                        break;
                    case "refresh_token":
                        tokens = store.Refresh(form["refresh_token"], clientId);
                        break;
                    // Grants other than the two above, client_credentials among them, get
                    // unsupported_grant_type here; Cognito also serves client_credentials.
                    default:
                        return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                }
                return tokens == null
                    ? Results.Json(new { error = "invalid_grant" }, statusCode: 400)
                    : Results.Json(new
                    {
                        access_token = tokens.AccessToken,
                        id_token = tokens.IdToken,
                        refresh_token = tokens.RefreshToken,
                        expires_in = tokens.ExpiresIn,
                        token_type = "Bearer"
                    });
            });

            // The hosted UI keeps no session here, so logging out only returns to the app's logout address.
            app.MapGet("logout", (string logout_uri, string redirect_uri) =>
            {
                // client_id is not read and logout_uri is not checked, whereas Cognito requires
                // client_id and only redirects to a sign-out URL registered for that client.
                var back = logout_uri ?? redirect_uri;
                return back == null ? Results.Content("<html><body>Signed out.</body></html>", "text/html") : Results.Redirect(back);
            });
        }

        private static IResult LoginForm(Dictionary<string, string> values, string error)
        {
            var hidden = string.Concat(values.Where(v => v.Key != "username" && v.Key != "password")
                .Select(v => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(v.Key)}\" value=\"{WebUtility.HtmlEncode(v.Value)}\"/>"));
            var html = "<!DOCTYPE html><html><head><title>Sign in</title></head><body><h2>Sign in</h2>"
                + (error == null ? "" : $"<p style=\"color:red\">{error}</p>")
                + $"<form method=\"post\" action=\"login\">{hidden}"
                + "<label>Email <input name=\"username\" type=\"email\"/></label><br/>"
                + "<label>Password <input name=\"password\" type=\"password\"/></label><br/>"
                + "<button type=\"submit\">Sign in</button></form></body></html>";
            return Results.Content(html, "text/html", null, error == null ? 200 : 401);
        }
    }
}
