/*
 * Builds Cognito user-pool, identity and email clients on first use with anonymous credentials,
 * caches them, and keeps the stored access token current. Token state is split between
 * SecureStorage (access_token, id_token, refresh_token, token_expires_in) and Preferences
 * (accessTokenCreated, a JSON-serialized UTC time). IsAccessTokenValid reads that state, and
 * RefreshAccessToken consults it before rewriting it after a successful REFRESH_TOKEN call.
 * CognitoUserId must be set before CognitoUser is first read, because the built user is cached.
 * CognitoUser and UserPool reuse the single IdentityClientProvider instance.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Amazon.Runtime;
using Amazon.SimpleEmail;
using CombinedApp.Helpers;
using CombinedApp.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using NLog;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.Helpers
{

    public static class AmazonCognitoHelper
    {
        /// <summary>
        /// Read only when CognitoUser is first built, so changing it afterwards does not change the
        /// cached user.
        /// </summary>
        public static string CognitoUserId = string.Empty;

        public static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private static CognitoUser cognitoUser;
        public static CognitoUser CognitoUser
        {
            get
            {
                if (cognitoUser is null)
                {
                    // The user built here is kept from then on, tied to whatever CognitoUserId
                    // held at this moment.
                    cognitoUser = GetCurrentUser(CognitoUserId);
                }
                return cognitoUser;
            }
        }
        private static CognitoUser GetCurrentUser(string userId)
        {
            return new CognitoUser(userId, Constants.CognitoClientId, UserPool, IdentityClientProvider);
        }

        private static CognitoUserPool userPool;
        public static CognitoUserPool UserPool
        {
            get
            {
                if (userPool is null)
                {
                    // Shares IdentityClientProvider with CognitoUser, so both talk to Cognito
                    // through one client and one region.
                    userPool = new CognitoUserPool(Constants.CognitoAuthPoolId, Constants.CognitoClientId, IdentityClientProvider);
                }
                return userPool;
            }
        }

        private static AmazonCognitoIdentityProviderClient identityClientProvider;

        public static AmazonCognitoIdentityProviderClient IdentityClientProvider
        {
            get
            {
                if (identityClientProvider is null)
                {
                    identityClientProvider = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), Constants.CognitoIdentityRegion);
                }
                return identityClientProvider;
            }
        }

        private static AmazonCognitoIdentityClient identityClient;

        public static AmazonCognitoIdentityClient IdentityClient
        {
            get
            {
                if (identityClient is null)
                {
                    identityClient = new AmazonCognitoIdentityClient(new AnonymousAWSCredentials(), Constants.CognitoIdentityRegion);
                }
                return identityClient;
            }
        }

        private static AmazonSimpleEmailServiceClient emailClient;

        /// <summary>
        /// The credentials are used only when the client is first created; later calls return the
        /// cached client whatever credentials they pass.
        /// </summary>
        public static AmazonSimpleEmailServiceClient EmailClient(AWSCredentials credentials)
        {
            if (emailClient is null)
            {
                emailClient = new AmazonSimpleEmailServiceClient(credentials, Constants.CognitoIdentityRegion);
            }
            return emailClient;
        }

        public static async Task<bool> IsAccessTokenValid()
        {
            string accessTokenCreated = Preferences.Get("accessTokenCreated", null);
            // No recorded creation time means no token was ever stored through RefreshAccessToken,
            // so it counts as invalid.
            if (accessTokenCreated is null)
            {
                return false;
            }

            // RefreshAccessToken stores DateTime.UtcNow, so this value and the UtcNow comparison
            // below use the same clock basis.
            DateTime? createdDateTime = JsonConvert.DeserializeObject<DateTime>(accessTokenCreated);
            int accessTokenExpiresInSeconds = int.Parse(await SecureStorage.GetAsync("token_expires_in"));

            // Example: created 10:00:00 UTC with token_expires_in "3600" gives an expiry of
            // 11:00:00, and the token counts as valid only strictly before that instant.
            DateTime? expiresOnDateTime = createdDateTime?.AddSeconds(accessTokenExpiresInSeconds);

            Logger.Debug($"Token Created: {createdDateTime}, Expires: {expiresOnDateTime}  =  {DateTime.UtcNow < expiresOnDateTime}");
            return DateTime.UtcNow < expiresOnDateTime;
        }

        public static async Task<bool> RefreshAccessToken(bool forceRefresh = false)
        {
            string aToken = await SecureStorage.GetAsync("access_token");
            Logger.Debug("ACCESS TOKEN IS: " + (string.IsNullOrEmpty(aToken) ? "empty" : "present"));
            // A refresh runs when forced, or when the token has expired and an access token is
            // stored. With no stored access token and no force, nothing is sent and the method
            // returns true.
            if ((!await IsAccessTokenValid() && !string.IsNullOrEmpty(aToken)) || forceRefresh)
            {
                try
                {
                    var result = await IdentityClientProvider.InitiateAuthAsync(new Amazon.CognitoIdentityProvider.Model.InitiateAuthRequest()
                    {
                        AuthFlow = AuthFlowType.REFRESH_TOKEN,
                        AuthParameters = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "REFRESH_TOKEN", await SecureStorage.GetAsync("refresh_token")}
                        },
                        ClientId = Constants.CognitoClientId
                    });
                    if (result.HttpStatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // Writing these values together resets the validity window, so
                        // IsAccessTokenValid now measures from this moment using the new
                        // ExpiresIn. The stored refresh token is left as it is and reused on the
                        // next refresh.
                        await SecureStorage.SetAsync("access_token", result.AuthenticationResult.AccessToken).ConfigureAwait(false);
                        await SecureStorage.SetAsync("id_token", result.AuthenticationResult.IdToken).ConfigureAwait(false);
                        await SecureStorage.SetAsync("token_expires_in", result.AuthenticationResult.ExpiresIn.ToString()).ConfigureAwait(false);
                        Preferences.Set("accessTokenCreated", JsonConvert.SerializeObject(DateTime.UtcNow));
                        Logger.Debug("AccessToken refreshed successfully");
                        return true;
                    }
                }
                catch (NotAuthorizedException ex)
                {
                    // NotAuthorizedException means Cognito rejected the refresh token. The stored
                    // expiry data and the user GUID go to App Center, and the method returns
                    // false.
                    Logger.Debug("ACCESS TOKEN INVALID");
                    var prop = new System.Collections.Generic.Dictionary<string, string> {
                        { "Invalid Access Token", App.UserProfile.UserGuid ?? "" },
                        { "token expires in", await SecureStorage.GetAsync("token_expires_in") },
                        { "accessTokenCreated", Preferences.Get("accessTokenCreated", "null") },
                    };
                    Crashes.TrackError(ex, prop);
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a network error, is reported with only the user
                    // GUID and also returns false.
                    Logger.Debug("Refresh access token exception.");
                    var prop = new System.Collections.Generic.Dictionary<string, string> {
                        { "Refresh token exception", App.UserProfile.UserGuid ?? "" },
                    };
                    Crashes.TrackError(ex, prop);
                    return false;
                }


            }
            // Also reached when no refresh was attempted because the token was still valid or no
            // access token was stored.
            return true;
        }
    }
}
