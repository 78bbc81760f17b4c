/*
 * Keeps the signed-in user's profile in sync with two back ends, the app's own API and the Cognito
 * user pool, and can also delete the Cognito user. UpdateCognitoProfile first pushes the profile
 * to the API through UpdateApiProfile. Then, when an access token is stored and the device has
 * internet, it refreshes the token and sends the profile as user attributes, optionally with the
 * newest bookmarks and notes. Both Cognito calls share one recovery path. On
 * NotAuthorizedException they log the failure and force a token refresh, then either send the
 * request again through RetryWithRefreshedToken or mark the login expired and navigate to the
 * sign-in page. Tokens are read from SecureStorage at each use, so a refresh is picked up by the
 * next read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;


namespace CombinedApp.Services
{
    public class ProfileService : IProfileService
    {
        /// <summary>
        /// Used only to send the user to the sign-in page when a forced token refresh fails.
        /// </summary>
        readonly INavigationService _navigationService;
        /// <summary>
        /// Client for the app's own API, used by UpdateApiProfile to save the profile.
        /// </summary>
        private readonly IHttpService _http;


        // ctor
        public ProfileService(INavigationService navigationService, IHttpService http)
        {
            _navigationService = navigationService;
            _http = http;

        }

        /// <summary>
        /// Returns true when Cognito accepts the update, and also when nothing is sent because no
        /// token is stored or there is no internet. Returns false on a non-OK status, on any caught
        /// error, or when the session has expired. The two flags add the bookmark and note
        /// attributes; without them those attributes are left out of the request.
        /// </summary>
        public async Task<bool> UpdateCognitoProfile(bool updateBookmarks = false, bool updateNotes = false)
        {
            // Runs before the token and network checks, so the API copy is attempted even when
            // Cognito is skipped; errors from its save call are caught and reported inside it.
            await this.UpdateApiProfile();

            if (!string.IsNullOrEmpty(await SecureStorage.GetAsync("access_token")) && Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // Only NotAuthorizedException is ignored here; the request below then goes out
                    // with whatever token is stored, and a rejection is handled by the catch
                    // further down.
                    await AmazonCognitoHelper.RefreshAccessToken(); //this might error if not needed
                }
                catch (NotAuthorizedException) { }

                // The whole profile is serialized with the server profile settings into one custom
                // attribute, and the display name is also sent on its own as the standard name
                // attribute.
                var newAttributes = new List<AttributeType> {
                    new AttributeType { Name = "custom:UserProfile", Value = JsonConvert.SerializeObject(App.UserProfile, App.ServerProfileJsonSettings) },
                    new AttributeType { Name = "name", Value = App.UserProfile.Name }
                };

                if (updateBookmarks)
                {
                    // Each block opens its own container scope, so the repository is resolved and
                    // disposed within that block.
                    using var sc = ContainerLocator.Container.CreateScope();
                    // Keeps at most the 50 most recently created bookmarks; with 120 stored, the
                    // 70 oldest are left out of the attribute.
                    var bookmarks = (await sc.Resolve<IBookmarkRepository>().GetAllAsync())
                        .OrderByDescending(b => b.Created).Take(50)
                        .ToList();
                    newAttributes.Add(new AttributeType
                    {
                        Name = "custom:Bookmarks",
                        //Add method - can't use value "[]"
                        Value = bookmarks.Count > 0 ? JsonConvert.SerializeObject(bookmarks, App.ServerBookmarkJsonSettings) : ""
                    });


                }

                if (updateNotes)
                {
                    using var sc = ContainerLocator.Container.CreateScope();
                    // Notes are ranked by last modification rather than creation, again capped at
                    // 50.
                    var notes = (await sc.Resolve<INoteRepository>().GetAllAsync())
                        .OrderByDescending(n => n.Modified).Take(50)
                        .ToList();
                    newAttributes.Add(new AttributeType
                    {
                        Name = "custom:Notes",
                        //Add method - can't use value "[]"
                        Value = notes.Count > 0
                            ? JsonConvert.SerializeObject(notes, App.ServerNoteJsonSettings)
                            : ""
                    });

                }

                // The token is read again after the refresh attempt, so a newly stored token is
                // the one sent.
                var updateUserRequest = new UpdateUserAttributesRequest
                    { AccessToken = await SecureStorage.GetAsync("access_token"), UserAttributes = newAttributes };

                try
                {
                    var updateResult = await AmazonCognitoHelper.IdentityClientProvider.UpdateUserAttributesAsync(
                            updateUserRequest)
                        .ConfigureAwait(false);
                    // A non-OK status counts as failure even though no exception was thrown.
                    if (updateResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                    {
                        await Device.InvokeOnMainThreadAsync(
                            () => ToastHelper.SendError("Profile Update failed, support notified"));


                        // A fresh Exception only carries the properties into crash reporting; the
                        // serialized response holds the details.
                        Crashes.TrackError(new Exception(), new Dictionary<string, string>
                        {
                            {
                                "Cognito User Profile Error",
                                $"UserGuid: {App.UserProfile.UserGuid}"
                            },
                            {
                                "HttpResponse",
                                JsonConvert.SerializeObject(updateResult, Newtonsoft.Json.Formatting.Indented)
                            }
                        });
                        return false;
                    }

                    await Device.InvokeOnMainThreadAsync(() =>
                        ToastHelper.SendMessage(Resources.AppResources.ProfileUpdated));

                    return true;
                }
                catch (NotAuthorizedException x)

                {
                    // Logs the user id and the stored token timing values before trying to
                    // recover; a missing user id is logged as an empty string.
                    Crashes.TrackError(x, new Dictionary<string, string>
                    {
                        { "Invalid Access Token", App.UserProfile.UserGuid ?? ""},
                        { "token expires in", await SecureStorage.GetAsync("token_expires_in") },
                        { "accessTokenCreated", Preferences.Get("accessTokenCreated", "null") }
                    });
                    // The forced refresh is the last chance to keep the session. Once it succeeds
                    // the update is sent once more with the new token.
                    if (!await AmazonCognitoHelper.RefreshAccessToken(true).ConfigureAwait(false))
                    {
                        App.UserProfile.UserState = UserState.LoginExpired; //prevent "login" dialog on exit
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            ToastHelper.SendWarning("Session expired, please login again to continue");
                            await _navigationService.NavigateAsync("/SignInPage");
                        });
                        return false;
                    }

                    // Reuses the same request object and replaces only its token, so the
                    // attributes built above are sent unchanged. The retry happens once, and its
                    // own failure returns false without another refresh.
                    return await RetryWithRefreshedToken(async token =>
                    {
                        updateUserRequest.AccessToken = token;
                        return (await AmazonCognitoHelper.IdentityClientProvider.UpdateUserAttributesAsync(updateUserRequest).ConfigureAwait(false)).HttpStatusCode;
                    });

                }
                catch (Exception x)
                {
                    // Any other failure, such as a network or service error, is logged and returns
                    // false with no message to the user.
                    Crashes.TrackError(x, new Dictionary<string, string>
                    {
                        { "Invalid Access Token", App.UserProfile.UserGuid ?? ""},
                        { "token expires in", await SecureStorage.GetAsync("token_expires_in") },
                        { "accessTokenCreated", Preferences.Get("accessTokenCreated", "null") }
                    });
                    return false;
                }
            }

            // Reached without calling Cognito when no token is stored or the device is offline;
            // callers still get true.
            return true;
        }


        /// <summary>
        /// Sends the profile to the app's API as serialized key-value JSON under a Guid id. Returns
        /// silently when the user has no id, the device is offline, or the id part is not a valid
        /// Guid.
        /// </summary>
        public async Task UpdateApiProfile()
        {

            //not even logged in yet
            if (string.IsNullOrEmpty(App.UserProfile.UserGuid) ||
                Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                return;


            // An id with a colon is split and the part after the first colon is parsed, so for
            // "prefix:<guid>" only the guid is used; an id without a colon is parsed whole.
            if (!Guid.TryParse(App.UserProfile.UserGuid.Contains(':')
                ? App.UserProfile.UserGuid.Split(':')[1]
                : App.UserProfile.UserGuid, out var uniqueId))

                return;

            try
            {
                // The response is not inspected; only an exception counts as failure.
                var fileResponse = await _http.SaveProfileAsync(new ProfileModel
                {
                    UniqueId = uniqueId,
                    KeyValuePairs = JsonConvert.SerializeObject(App.UserProfile, App.ServerProfileJsonSettings)
                }).ConfigureAwait(false);

            }

            catch (Exception x)
            {
                // Errors are written to the console and to crash reporting, then swallowed, so the
                // caller's Cognito update still runs.
                Console.WriteLine(x);
                Crashes.TrackError(x, new Dictionary<string, string>
                {
                    {
                        "API User Profile Error",
                        $"UserGuid: {App.UserProfile.UserGuid}"
                    }
                
                });
            }
        }

        /// <summary>
        /// Deletes the Cognito user with the stored access token. Returns true only when the
        /// delete, or its single retry after a forced refresh, gets an OK status. With no token or
        /// no internet it returns false without calling the service.
        /// </summary>
        public async Task<bool> DeleteCognitoProfile()
        {

            if (!string.IsNullOrEmpty(await SecureStorage.GetAsync("access_token")) && Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                try
                {
                    // As in UpdateCognitoProfile, a NotAuthorizedException from this refresh is
                    // ignored and left for the delete call to surface.
                    await AmazonCognitoHelper.RefreshAccessToken(); //this might error if not needed
                }
                catch (NotAuthorizedException) { }



                var deleteUserRequest = new DeleteUserRequest
                { AccessToken = await SecureStorage.GetAsync("access_token") };

                try
                {
                    var deleteResult = await AmazonCognitoHelper.IdentityClientProvider.DeleteUserAsync(
                            deleteUserRequest)
                        .ConfigureAwait(false);
                    if (deleteResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                    {
                        await Device.InvokeOnMainThreadAsync(
                            () => ToastHelper.SendError("Delete profile failed, support notified"));


                        Crashes.TrackError(new Exception(), new Dictionary<string, string>
                        {
                            {
                                "Cognito Delete Profile Error",
                                $"UserGuid: {App.UserProfile.UserGuid}"
                            },
                            {
                                "HttpResponse",
                                JsonConvert.SerializeObject(deleteResult, Newtonsoft.Json.Formatting.Indented)
                            }
                        });
                        return false;
                    }

                    // On success the same profile-updated message used for updates is shown.
                    await Device.InvokeOnMainThreadAsync(() =>
                        ToastHelper.SendMessage(Resources.AppResources.ProfileUpdated));

                    return true;
                }
                catch (NotAuthorizedException x)

                {
                    // Same recovery as the update: log, force a refresh, then either retry once or
                    // expire the session and go to sign-in.
                    Crashes.TrackError(x, new Dictionary<string, string>
    {
        { "Invalid Access Token", App.UserProfile.UserGuid ?? ""},
        { "token expires in", await SecureStorage.GetAsync("token_expires_in") },
        { "accessTokenCreated", Preferences.Get("accessTokenCreated", "null") }
    });
                    if (!await AmazonCognitoHelper.RefreshAccessToken(true).ConfigureAwait(false))
                    {
                        App.UserProfile.UserState = UserState.LoginExpired; //prevent "login" dialog on exit
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            ToastHelper.SendWarning("Session expired, please login again to continue");
                            await _navigationService.NavigateAsync("/SignInPage");
                        });
                        return false;
                    }

                    // After a successful forced refresh the delete is sent once more with the new
                    // token.
                    return await RetryWithRefreshedToken(async token =>
                    {
                        deleteUserRequest.AccessToken = token;
                        return (await AmazonCognitoHelper.IdentityClientProvider.DeleteUserAsync(deleteUserRequest).ConfigureAwait(false)).HttpStatusCode;
                    });

                }
                catch (Exception x)
                {

                    // Logged under a delete-specific key rather than the "Invalid Access Token"
                    // key used elsewhere.
                    Crashes.TrackError(x, new Dictionary<string, string>
    {
        { "Delete User Profile Error", App.UserProfile.UserGuid ?? ""},
        { "token expires in", await SecureStorage.GetAsync("token_expires_in") },
        { "accessTokenCreated", Preferences.Get("accessTokenCreated", "null") }
    });
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends a call once more with the access token that a forced refresh has just stored. True,
        /// with the profile-updated toast, only when the service accepts it.
        /// </summary>
        private static async Task<bool> RetryWithRefreshedToken(Func<string, Task<System.Net.HttpStatusCode>> send)
        {
            try
            {
                // The token is read from storage at call time, after the forced refresh has stored
                // it; any status other than OK returns false with no message.
                if (await send(await SecureStorage.GetAsync("access_token")) != System.Net.HttpStatusCode.OK)
                    return false;
            }
            catch (Exception retryError)
            {
                // Exceptions from the retry are logged without extra properties and end in false;
                // no further refresh is tried.
                Crashes.TrackError(retryError);
                return false;
            }
            await Device.InvokeOnMainThreadAsync(() =>
                ToastHelper.SendMessage(Resources.AppResources.ProfileUpdated));
            return true;
        }
    }
}
