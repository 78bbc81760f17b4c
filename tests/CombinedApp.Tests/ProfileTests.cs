/*
 * End-to-end tests of the profile pages. Each test seeds a user with a saved profile in the local
 * sign-in store and signs in through the local server's login redirect on a freshly started phone.
 * It then picks the restored guide, opens a profile page from the menu and drives that page's view
 * model on the main thread. Results are checked in three places: the user's attributes in the
 * sign-in store, the profile the local server returns for the user's sub, and the profile JSON
 * saved in preferences. Background saves are awaited by polling with PhoneApp.Until instead of
 * fixed delays.
 */
using Amazon.CognitoIdentityProvider;
using Android.Content;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Droid.Helpers;
using CombinedApp.Helpers;
using CombinedApp.ViewModels;
using CombinedApp.Views;
using CombinedApp.Views.Login;
using CombinedApp.Views.MO;
using CombinedApp.Views.Package;
using CombinedApp.Views.User;
using Firebase.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace CombinedApp.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Each read builds a new CognitoLocalStore instance, so the helpers below never hold one
        /// between calls.
        /// </summary>
        static CognitoLocalStore Store => new CognitoLocalStore();

        /// <summary>The user's attributes in the sign-in service; null once the user is gone.</summary>
        static Dictionary<string, string> Attributes(string user) => Store.Update(d => d.Users.FirstOrDefault(u => u.Username == user)?.Attributes);

        /// <summary>
        /// The server nests the profile as a JSON string under KeyValuePairs, so it is parsed
        /// twice: first the envelope, then that string.
        /// </summary>
        static async Task<JObject> ServerProfileAsync(string uniqueId) =>
            JObject.Parse((string)JObject.Parse(await LocalServer.GetAsync("api/App/Profile?uniqueId=" + uniqueId))["KeyValuePairs"]);

        /// <summary>
        /// Deserialized again on every read, so an assert sees whatever the app last wrote under
        /// the UserProfile preference.
        /// </summary>
        static UserProfile SavedProfile => JsonConvert.DeserializeObject<UserProfile>(Preferences.Get("UserProfile", ""));

        /// <summary>
        /// Delivers a lookup as if pushed through Firebase; the message's Content is itself
        /// serialized JSON holding the lookup's Id and Title, so the lookup is encoded twice inside
        /// the payload.
        /// </summary>
        static void PushLookup(int id, string type, int lookupId, string title) => new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage(id.ToString(),
            new Dictionary<string, string> { ["message"] = JsonConvert.SerializeObject(new { Id = id, Created = DateTimeOffset.UtcNow, ShortCode = "_", MessageType = type, MessageAction = "AD", Summary = title, Content = JsonConvert.SerializeObject(new { Id = lookupId, Title = title }) }) }));

        /// <summary>
        /// A returning user of the sign-in service (a profile with Demo Hospital's guide 1000, grade 7, profession 9 and area 10) signs in on a fresh phone
        /// that has the grade, profession and practice area lookups; the guide is restored and opened, and the menu item opens the page.
        /// </summary>
        static async Task<(PhoneApp Phone, string User, string Sub)> SignInAndOpenAsync(string menuRoute)
        {
            var phone = await PhoneApp.StartAsync();
            // The lookups must be stored before sign-in so the restored GradeId 7, ProfessionId 9
            // and PracticeAreaId 10 can be matched to entries on the edit page.
            PushLookup(601, "GR", 7, "Consultant");
            PushLookup(602, "GR", 8, "Registrar");
            PushLookup(603, "PR", 9, "Pharmacist");
            PushLookup(604, "PA", 10, "Microbiology");
            // Grades must reach exactly 2 because two GR messages were pushed; professions and
            // practice areas need only one each.
            await PhoneApp.Until(() => { using var db = new DataContext(); return db.Grades.Count() == 2 && db.Professions.Any() && db.PracticeAreas.Any(); });
            // A fresh random username per call keeps tests from sharing or colliding on a seeded
            // user.
            var user = $"p{Guid.NewGuid():N}@example.org";
            // The custom:UserProfile attribute is the profile the app restores after sign-in:
            // organisation key, guide 1000 marked current and downloaded, and the three lookup
            // ids.
            Store.SeedUser(user, "Secret1!", new Dictionary<string, string> { ["email"] = user, ["name"] = "Pat Profile",
                ["custom:UserProfile"] = "{\"CurrentMoMasterKey\":\"MK-DEMO\",\"CurrentShortCode\":\"DEMO\",\"CurrentGuideId\":1000,\"DownloadedGuideIds\":{\"1000\":true},\"GradeId\":7,\"ProfessionId\":9,\"PracticeAreaId\":10}" });
            // Redirects are disabled so the login response's Location header, the callback URI,
            // can be handed to the app's callback activity instead of being followed by
            // HttpClient.
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var login = await http.GetAsync($"{LocalServer.Url}login?client_id={Constants.CognitoClientId}&redirect_uri={Constants.CognitoCallbackUrlEscaped}&username={Uri.EscapeDataString(user)}&password=Secret1!");
                // Creating the callback activity from an ACTION_VIEW intent on that URI stands in
                // for the browser returning to the app after login.
                var callback = phone.Instrumentation.NewActivity(typeof(OidcCallbackActivity), new Intent(Intent.ActionView, Android.Net.Uri.Parse(login.Headers.Location.OriginalString)));
                phone.Instrumentation.CallActivityOnCreate(callback, null);
            }
            // A longer wait of 60 covers token exchange, profile restore and loading the guide
            // list.
            var guides = await phone.WaitForAsync<SelectPackagePage, SelectPackagePageViewModel>(60);
            await PhoneApp.Until(() => guides.Packages?.Count > 0);
            // Tapping the first package selects the restored guide; the master-detail page
            // appearing afterwards marks the end of that flow.
            await Device.InvokeOnMainThreadAsync(() => guides.ListItemTappedCommand.Execute(new ItemTappedEventArgs { ItemData = guides.Packages[0] }));
            await PhoneApp.Until(() => Application.Current.MainPage is MainMasterDetailPage);
            await Device.InvokeOnMainThreadAsync(() => ((MainMasterDetailPageViewModel)Application.Current.MainPage.BindingContext).NavigateCommand.Execute(menuRoute));
            // The sub attribute is the user's id in the sign-in service; the server profile is
            // looked up by it as uniqueId.
            return (phone, user, Attributes(user)["sub"]);
        }

        /// <summary>
        /// Checks that the token is gone, that currentStage and currentPage are back at 0 and 1,
        /// and that no package is left active, current or downloaded. The -1 defaults make a
        /// missing key fail the check.
        /// </summary>
        static async Task AssertSignedOutAsync(PhoneApp phone)
        {
            await phone.WaitForAsync<SignInPage, SignInPageViewModel>();
            Assert.Null(await SecureStorage.GetAsync("access_token"));
            Assert.Equal((0, 1), (Preferences.Get("currentStage", -1), Preferences.Get("currentPage", -1)));
            using var db = new DataContext();
            Assert.DoesNotContain(db.Packages, p => p.IsActive || p.IsCurrentGuide || p.IsDownloaded);
        }

        /// <summary>
        /// Grade changes save as soon as they are picked, while the name saves only on Save;
        /// choosing a new organisation returns to the same edit page showing it.
        /// </summary>
        [Fact]
        public async Task EditProfileSavesEachChangeAndChangingOrganisationComesBackWithTheNewOne()
        {
            var (phone, user, sub) = await SignInAndOpenAsync("NavigationPage/EditUserProfilePage");
            var edit = await phone.WaitForAsync<EditUserProfilePage, EditUserProfilePageViewModel>();
            await PhoneApp.Until(() => edit.IsEnabled);
            // The organisation name comes from the restored master key, and grade 7 is preselected
            // from the saved profile.
            Assert.Equal(("Pat Profile", "Demo Trust", 7), (edit.UserName, edit.CurrentMoName, edit.SelectedGrade.Id));
            Assert.Equal(new[] { "Consultant", "Registrar" }, edit.Grades.Select(g => g.Title));
            Assert.Equal(new[] { "Pharmacist" }, edit.ProfessionOptions.Select(p => p.Title));

            var page = phone.Showing;
            // Sets the grades combo box as a user would; Grades[1] is the second pushed grade, id
            // 8.
            await Device.InvokeOnMainThreadAsync(() => page.FindByName<SfComboBox>("grades").SelectedItem = edit.Grades[1]);
            // The grade reaches the sign-in service before Save is pressed.
            await PhoneApp.Until(() => Attributes(user)["custom:UserProfile"].Contains("\"GradeId\":8"));
            await Device.InvokeOnMainThreadAsync(() => edit.UserName = "Dr Pat Edited");
            await Device.InvokeOnMainThreadAsync(() => edit.SaveCommand.Execute());

            await PhoneApp.Until(() => Attributes(user)["name"] == "Dr Pat Edited");
            // Both the server and the local preference must reflect the name and grade after Save.
            var server = await ServerProfileAsync(sub);
            Assert.Equal(("Dr Pat Edited", 8), ((string)server["Name"], (int)server["GradeId"]));
            Assert.Equal(("Dr Pat Edited", 8), (SavedProfile.Name, SavedProfile.GradeId));

            // Organisation change flow: search by name, tap the result with the wanted master key,
            // then accept the confirmation popup.
            await Device.InvokeOnMainThreadAsync(() => edit.SelectMoCommand.Execute());
            var select = await phone.WaitForAsync<SelectMoPage, SelectMoPageViewModel>();
            await Device.InvokeOnMainThreadAsync(() => select.SearchCommand.Execute("Northfield"));
            await PhoneApp.Until(() => select.SearchResults?.Any(s => s.MasterKey == "MK-NFH-GEN") == true);
            await Device.InvokeOnMainThreadAsync(() => select.ItemTappedCommand.Execute(select.SearchResults.First(s => s.MasterKey == "MK-NFH-GEN")));
            await PhoneApp.Until(() => SfPopupLayout.Current?.IsOpen == true);
            await Device.InvokeOnMainThreadAsync(() => SfPopupLayout.Current.Accept());

            // Assert.Same proves navigation returned to the existing edit view model rather than
            // building a new one.
            Assert.Same(edit, await phone.WaitForAsync<EditUserProfilePage, EditUserProfilePageViewModel>());
            await PhoneApp.Until(() => edit.CurrentMoName == "Northfield Health");
            await PhoneApp.Until(() => Attributes(user)["custom:UserProfile"].Contains("MK-NFH-GEN"));
            // The new master key is stored on the server as well as in the sign-in attribute.
            Assert.Equal("MK-NFH-GEN", (string)(await ServerProfileAsync(sub))["CurrentMoMasterKey"]);
        }

        [Fact]
        public async Task OpeningEditProfileShowsAndKeepsTheSavedProfessionAndArea()
        {
            var (phone, _, _) = await SignInAndOpenAsync("NavigationPage/EditUserProfilePage");
            var edit = await phone.WaitForAsync<EditUserProfilePage, EditUserProfilePageViewModel>();
            await PhoneApp.Until(() => edit.IsEnabled);
            // Profession and area are checked with ?. so a missing selection fails the equality
            // check instead of throwing.
            Assert.Equal((7, 9, 10), (edit.SelectedGrade.Id, edit.SelectedProfession?.Id, edit.SelectedPracticeArea?.Id));
            // Opening the page must not overwrite the saved ids.
            Assert.Equal((9, 10), (SavedProfile.ProfessionId, SavedProfile.PracticeAreaId));
        }

        [Fact]
        public async Task MexEditProfileSavesTheNamesToTheServerAndTheSignInService()
        {
            var (phone, user, sub) = await SignInAndOpenAsync("NavigationPage/MexEditProfilePage");
            var edit = await phone.WaitForAsync<MexEditProfilePage, MexEditProfilePageViewModel>();
            await PhoneApp.Until(() => edit.IsEnabled);

            await Device.InvokeOnMainThreadAsync(() => edit.FirstNameText = "Pat");
            await Device.InvokeOnMainThreadAsync(() => edit.LastNameText = "Mex");
            await Device.InvokeOnMainThreadAsync(() => edit.SaveCommand.Execute());

            // Waiting on the attribute for the last name means both names have been sent; the
            // server's Email is expected to still be the sign-in username.
            await PhoneApp.Until(() => Attributes(user)["custom:UserProfile"].Contains("\"LastName\":\"Mex\""));
            var server = await ServerProfileAsync(sub);
            Assert.Equal(("Pat", "Mex", user), ((string)server["FirstName"], (string)server["LastName"], (string)server["Email"]));
            Assert.Equal(("Pat", "Mex"), (SavedProfile.FirstName, SavedProfile.LastName));

            // Only the email changes, while the sign-in service refuses the session's access token:
            // the token is refreshed and the change saved with the new one.
            var access = await SecureStorage.GetAsync("access_token");
            // Removing the current token from the store makes the sign-in service reject it on the
            // next save.
            Store.Update(d => d.AccessTokens.Remove(access));
            await Device.InvokeOnMainThreadAsync(() => edit.EmailEntryText = "pat.mex@example.health");
            // The new email must pass the page's validation, or Save would not send it.
            Assert.False(edit.EmailAddressHasError);
            await Device.InvokeOnMainThreadAsync(() => edit.SaveCommand.Execute());
            await PhoneApp.Until(() => Attributes(user)["custom:UserProfile"].Contains("pat.mex@example.health"));
            Assert.Equal("pat.mex@example.health", SavedProfile.Email);
        }

        [Fact]
        public async Task SignOutClearsTheSessionAndGuidesAndShowsSignIn()
        {
            // Logging out keeps the user in the sign-in service (Attributes stays non-null) but
            // marks the saved profile LoggedOut with no UserGuid.
            var (phone, user, _) = await SignInAndOpenAsync("NavigationPage/EditUserProfilePage");
            var edit = await phone.WaitForAsync<EditUserProfilePage, EditUserProfilePageViewModel>();
            await PhoneApp.Until(() => edit.IsEnabled);

            await Device.InvokeOnMainThreadAsync(() => edit.LogoutCommand.Execute());

            await AssertSignedOutAsync(phone);
            Assert.Equal((UserState.LoggedOut, null), (SavedProfile.UserState, SavedProfile.UserGuid));
            Assert.NotNull(Attributes(user));
        }

        [Fact]
        public async Task DeleteProfileNeedsTheNetworkThenDeletesTheUserAndClearsTheServerProfile()
        {
            var (phone, user, sub) = await SignInAndOpenAsync("NavigationPage/EditUserProfilePage");
            var edit = await phone.WaitForAsync<EditUserProfilePage, EditUserProfilePageViewModel>();
            await PhoneApp.Until(() => edit.IsEnabled);
            await Device.InvokeOnMainThreadAsync(() => edit.DeleteProfileCommand.Execute());
            var delete = await phone.WaitForAsync<DeleteUserProfilePage, DeleteUserProfilePageViewModel>();

            // The alert count is taken first so the wait below only succeeds on a new alert.
            var alerts = PlatformDialogs.Alerts.Count;
            // Setting COMBINEDAPP_NETWORK to None makes the app see no connection; the finally
            // restores it even if the wait times out, so later steps and tests run online.
            Environment.SetEnvironmentVariable("COMBINEDAPP_NETWORK", "None");
            try
            {
                await Device.InvokeOnMainThreadAsync(() => delete.ConfirmCommand.Execute());
                await PhoneApp.Until(() => PlatformDialogs.Alerts.Count > alerts);
            }
            finally
            {
                Environment.SetEnvironmentVariable("COMBINEDAPP_NETWORK", null);
            }
            Assert.Equal("No available network connection", PlatformDialogs.Alerts.Last().Title);
            // After the offline failure the delete page stays shown and the user still exists.
            Assert.IsType<DeleteUserProfilePage>(await phone.SettledAsync());
            Assert.NotNull(Attributes(user));

            // The sign-in service has meanwhile refused the access token: it is refreshed and the delete sent again.
            var access = await SecureStorage.GetAsync("access_token");
            Store.Update(d => d.AccessTokens.Remove(access));
            await Device.InvokeOnMainThreadAsync(() => delete.ConfirmCommand.Execute());

            var confirm = await phone.WaitForAsync<ConfirmDeleteUserProfilePage, ConfirmDeleteUserProfilePageViewModel>();
            // After the delete, the user is gone from the sign-in service and the server has
            // cleared Name and Email but kept the organisation master key.
            Assert.Null(Attributes(user));
            var server = await ServerProfileAsync(sub);
            Assert.Equal((null, null), ((string)server["Name"], (string)server["Email"]));
            Assert.Equal("MK-DEMO", (string)server["CurrentMoMasterKey"]);
            Assert.Null(SavedProfile.UserGuid);
            // Confirming the final page ends in the same signed-out state as a logout.
            await Device.InvokeOnMainThreadAsync(() => confirm.ConfirmCommand.Execute());
            await AssertSignedOutAsync(phone);
        }
    }
}
