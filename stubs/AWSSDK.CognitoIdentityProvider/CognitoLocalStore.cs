// Stand-in for the Cognito user pool's own storage: users, attributes, codes, tokens and identities kept in one local JSON file, shared by the local sign-in pages (ApiServer) and the client stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;

namespace Amazon.CognitoIdentityProvider
{
    public class CognitoStoredUser
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
    }

    public class CognitoStoredGrant
    {
        public string Username { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }

    public class CognitoStoredIdentity
    {
        public string IdentityId { get; set; }
        public string IdentityPoolId { get; set; }
        public DateTime Created { get; set; }
    }

    public class CognitoStoreData
    {
        public List<CognitoStoredUser> Users { get; set; } = new List<CognitoStoredUser>();
        public Dictionary<string, CognitoStoredGrant> Codes { get; set; } = new Dictionary<string, CognitoStoredGrant>();
        public Dictionary<string, CognitoStoredGrant> AccessTokens { get; set; } = new Dictionary<string, CognitoStoredGrant>();
        public Dictionary<string, CognitoStoredGrant> RefreshTokens { get; set; } = new Dictionary<string, CognitoStoredGrant>();
        public List<CognitoStoredIdentity> Identities { get; set; } = new List<CognitoStoredIdentity>();
    }

    public class CognitoTokenSet
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// The file is read and rewritten under an exclusive handle for every operation, so the server and the app
    /// (separate processes) see each other's users and tokens.
    /// </summary>
    public class CognitoLocalStore
    {
        /// <summary>
        /// The lifetime is fixed at one hour here. In Cognito it is set per app client, with one
        /// hour as the default.
        /// </summary>
        public const int AccessTokenSeconds = 3600;
        private static readonly object Gate = new object();
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { WriteIndented = true };

        public string FilePath { get; }

        public CognitoLocalStore(string filePath = null)
        {
            FilePath = filePath ?? Environment.GetEnvironmentVariable("COMBINEDAPP_COGNITO_STORE");
            if (string.IsNullOrEmpty(FilePath))
            {
                FilePath = Path.Combine(Path.GetTempPath(), "combinedapp-cognito.json");
            }
        }

        public T Update<T>(Func<CognitoStoreData, T> change)
        {
            lock (Gate)
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                Directory.CreateDirectory(dir);
                for (var attempt = 0; ; attempt++)
                {
                    FileStream stream;
                    try
                    {
                        stream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch (IOException) when (attempt < 200)
                    {
                        Thread.Sleep(25);
                        continue;
                    }
                    using (stream)
                    {
                        var data = stream.Length == 0 ? new CognitoStoreData() : JsonSerializer.Deserialize<CognitoStoreData>(stream, Json);
                        var result = change(data);
                        stream.SetLength(0);
                        JsonSerializer.Serialize(stream, data, Json);
                        return result;
                    }
                }
            }
        }

        public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

        /// <summary>Adds the user unless one with that username exists; a new user gets a fresh "sub".</summary>
        public void SeedUser(string username, string password, Dictionary<string, string> attributes)
        {
            Update(d =>
            {
                if (d.Users.Any(u => u.Username == username)) return false;
                var attrs = new Dictionary<string, string>(attributes) { ["sub"] = Guid.NewGuid().ToString() };
                d.Users.Add(new CognitoStoredUser { Username = username, Password = password, Attributes = attrs });
                return true;
            });
        }

        /// <summary>Checks the password and returns a one-time authorization code, or null.</summary>
        public string CreateCode(string username, string password, string clientId, string redirectUri)
        {
            return Update(d =>
            {
                var user = d.Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase) && u.Password == password);
                if (user == null) return null;
                var code = NewToken();
                d.Codes[code] = new CognitoStoredGrant { Username = user.Username, ClientId = clientId, RedirectUri = redirectUri, ExpiresUtc = DateTime.UtcNow.AddMinutes(5) };
                return code;
            });
        }

        /// <summary>Exchanges a code (once) for access, id and refresh tokens; null when unknown, used or expired.</summary>
        public CognitoTokenSet RedeemCode(string code, string clientId)
        {
            return Update(d =>
            {
                if (code == null || !d.Codes.TryGetValue(code, out var grant)) return null;
                d.Codes.Remove(code);
                if (grant.ExpiresUtc < DateTime.UtcNow || (clientId != null && clientId != grant.ClientId)) return null;
                var tokens = Issue(d, grant.Username, grant.ClientId);
                tokens.RefreshToken = NewToken();
                // Refresh tokens always last thirty days here. Cognito lets each app client set
                // this lifetime, with thirty days as the default.
                d.RefreshTokens[tokens.RefreshToken] = new CognitoStoredGrant { Username = grant.Username, ClientId = grant.ClientId, ExpiresUtc = DateTime.UtcNow.AddDays(30) };
                return tokens;
            });
        }

        /// <summary>New access and id tokens for a valid refresh token; null otherwise.</summary>
        public CognitoTokenSet Refresh(string refreshToken, string clientId)
        {
            return Update(d =>
            {
                if (refreshToken == null || !d.RefreshTokens.TryGetValue(refreshToken, out var grant)) return null;
                if (grant.ExpiresUtc < DateTime.UtcNow || (clientId != null && clientId != grant.ClientId) || d.Users.All(u => u.Username != grant.Username)) return null;
                return Issue(d, grant.Username, grant.ClientId);
            });
        }

        private static CognitoTokenSet Issue(CognitoStoreData d, string username, string clientId)
        {
            // These tokens are random hex strings, whereas Cognito issues signed JWT access and id
            // tokens that clients can decode.
            var tokens = new CognitoTokenSet { AccessToken = NewToken(), IdToken = NewToken(), ExpiresIn = AccessTokenSeconds };
            d.AccessTokens[tokens.AccessToken] = new CognitoStoredGrant { Username = username, ClientId = clientId, ExpiresUtc = DateTime.UtcNow.AddSeconds(AccessTokenSeconds) };
            return tokens;
        }

        /// <summary>Runs the change on the user the access token belongs to; returns false for an unknown or expired token.</summary>
        public bool WithUser(string accessToken, Action<CognitoStoreData, CognitoStoredUser> change)
        {
            return Update(d =>
            {
                if (accessToken == null || !d.AccessTokens.TryGetValue(accessToken, out var grant) || grant.ExpiresUtc < DateTime.UtcNow) return false;
                var user = d.Users.FirstOrDefault(u => u.Username == grant.Username);
                if (user == null) return false;
                change(d, user);
                return true;
            });
        }

        /// <summary>Removes the user with every token issued to them.</summary>
        public static void RemoveUser(CognitoStoreData d, CognitoStoredUser user)
        {
            d.Users.Remove(user);
            foreach (var map in new[] { d.Codes, d.AccessTokens, d.RefreshTokens })
            {
                foreach (var key in map.Where(p => p.Value.Username == user.Username).Select(p => p.Key).ToList())
                {
                    map.Remove(key);
                }
            }
        }

        /// <summary>A new identity "region:guid" for the pool, kept in the store.</summary>
        public string NewIdentity(string identityPoolId, string region)
        {
            return Update(d =>
            {
                var id = $"{region}:{Guid.NewGuid()}";
                d.Identities.Add(new CognitoStoredIdentity { IdentityId = id, IdentityPoolId = identityPoolId, Created = DateTime.UtcNow });
                return id;
            });
        }
    }
}
