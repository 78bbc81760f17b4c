/*
 * Tests onboarding end to end: the walkthrough, sign-in through the hosted sign-in pages backed by
 * CognitoLocalStore, anonymous identities, token refresh and expiry, registration lookups
 * delivered by push, the Mex pages, choosing an organisation and restoring guides from a legacy
 * install. SignInAsync seeds a user, starts the app's login and fetches the opened sign-in URL
 * directly with the credentials. It then passes the redirect's Location to the callback activity,
 * as Android would. Answer queues replies for the next confirm dialogs, and StartOnSelectMoAsync
 * seeds the stage so the app resumes on the organisation screen. Results are checked in
 * Preferences, SecureStorage, the store and the recorded alerts and toasts.
 */
using System.Reflection;
using Amazon.CognitoIdentityProvider;
using Android.App;
using Android.Content;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Droid.Helpers;
using CombinedApp.Helpers;
using CombinedApp.Resources;
using CombinedApp.ViewModels;
using CombinedApp.Views;
using CombinedApp.Views.Login;
using CombinedApp.Views.MO;
using CombinedApp.Views.Package;
using CombinedApp.Views.Register;
using CombinedApp.Views.User;
using CombinedApp.Views.Walkthrough;
using Firebase.Messaging;
using Newtonsoft.Json;
using Plugin.Toast;
using Syncfusion.SfMaps.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace CombinedApp.Tests
{
    public class OnboardingTests
    {
        /// <summary>
        /// The store is read through Update, whose lambda returns the value it reads, as Sub and
        /// several assertions do.
        /// </summary>
        static CognitoLocalStore Store => new CognitoLocalStore();

        static UserProfile SavedProfile => JsonConvert.DeserializeObject<UserProfile>(Preferences.Get("UserProfile", ""));

        static void Answer(params bool[] answers)
        {
            // Answers left over from an earlier test are drained first, so the next dialogs
            // consume only these, in order.
            while (PlatformDialogs.AlertAnswers.TryDequeue(out _)) { }
            foreach (var answer in answers) PlatformDialogs.AlertAnswers.Enqueue(answer);
        }

        static async Task<SignInPageViewModel> ToSignInAsync(PhoneApp phone)
        {
            // Skip leaves the walkthrough at once and moves on to sign-in.
            var walkthrough = await phone.WaitForAsync<WalkthroughCarouselPage, WalkthroughCarouselPageViewModel>();
            await Device.InvokeOnMainThreadAsync(() => walkthrough.SkipCommand.Execute());
            return await phone.WaitForAsync<SignInPage, SignInPageViewModel>();
        }

        /// <summary>Android hands the redirect to the activity whose intent filter takes it.</summary>
        static void Callback(PhoneApp phone, string redirect)
        {
            // Fails unless the redirect starts with "scheme:path?" of an intent filter declared on
            // OidcCallbackActivity. The line-392 callback, for example, must begin with one of
            // those prefixes, so a drift between the app's filter and its callback URL is caught.
            Assert.Contains(typeof(OidcCallbackActivity).GetCustomAttributes<IntentFilterAttribute>(), f => redirect.StartsWith($"{f.DataScheme}:{f.DataPath}?"));
            // The activity gets a VIEW intent carrying the redirect, and CallActivityOnCreate then
            // runs its OnCreate, where the redirect is handled.
            var activity = phone.Instrumentation.NewActivity(typeof(OidcCallbackActivity), new Intent(Intent.ActionView, Android.Net.Uri.Parse(redirect)));
            phone.Instrumentation.CallActivityOnCreate(activity, null);
        }

        /// <summary>A new user of the sign-in service signs in (on the page the app opened) from a fresh start.</summary>
        static async Task<(PhoneApp Phone, RegistrationPageViewModel Registration, string User)> SignInAsync(string serverProfile = null, Action beforeCallback = null)
        {
            var phone = await PhoneApp.StartAsync();
            // A fresh address per run keeps seeded users from colliding with those of other tests.
            var user = $"u{Guid.NewGuid():N}@example.org";
            var attributes = new Dictionary<string, string> { ["email"] = user, ["name"] = "Dr Test" };
            // custom:UserProfile carries a profile stored on the service side; one test seeds only
            // a master key in it.
            if (serverProfile != null) attributes["custom:UserProfile"] = serverProfile;
            Store.SeedUser(user, "Secret1!", attributes);
            // The count is taken first so the wait below notices only a URL opened by this login.
            var opened = Browser.Opened.Count;
            var signIn = await ToSignInAsync(phone);
            await Device.InvokeOnMainThreadAsync(() => signIn.LoginCommand.Execute());
            await PhoneApp.Until(() => Browser.Opened.Count > opened);
            // Redirects are not followed so the response's Location, the callback URL with its
            // code, can be read and handed to the app.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // The credentials are appended as query parameters to the sign-in URL the app opened.
            var login = await http.GetAsync($"{Browser.Opened.Last()}&username={Uri.EscapeDataString(user)}&password=Secret1!");
            // Runs before the app handles the callback, so a test can prepare what happens during
            // it.
            beforeCallback?.Invoke();
            Callback(phone, login.Headers.Location.OriginalString);
            return (phone, await phone.WaitForAsync<RegistrationPage, RegistrationPageViewModel>(30), user);
        }

        static async Task<(PhoneApp Phone, EditUserProfilePageViewModel Edit, string User)> SignInAndEditProfileAsync()
        {
            var (phone, registration, user) = await SignInAsync();
            // The profile's UserGuid is the user's sub attribute in the store.
            Assert.Equal(("Dr Test", Sub(user)), (App.UserProfile.Name, App.UserProfile.UserGuid));
            await Device.InvokeOnMainThreadAsync(() => registration.NavigateCommand.Execute("EditUserProfilePage"));
            var edit = await phone.WaitForAsync<EditUserProfilePage, EditUserProfilePageViewModel>();
            // The edit page is only usable once IsEnabled is set.
            await PhoneApp.Until(() => edit.IsEnabled);
            return (phone, edit, user);
        }

        static string Sub(string user) => Store.Update(d => d.Users.First(u => u.Username == user).Attributes["sub"]);

        [Fact]
        public async Task WalkthroughContinuesThroughItsItemsToSignIn()
        {
            var phone = await PhoneApp.StartAsync();
            var walkthrough = await phone.WaitForAsync<WalkthroughCarouselPage, WalkthroughCarouselPageViewModel>();
            var page = phone.Showing;

            // Starting at 1, Continue is pressed Count - 1 times. With three items that is two
            // presses, which ends on the last item.
            for (var i = 1; i < walkthrough.Items.Count; i++) await Device.InvokeOnMainThreadAsync(() => walkthrough.ContinueCommand.Execute());
            Assert.True(walkthrough.CurrentItem.IsLastScreen);
            // On the last screen the page's first toolbar item is disabled.
            Assert.False(page.ToolbarItems[0].IsEnabled);
            await Device.InvokeOnMainThreadAsync(() => walkthrough.ContinueCommand.Execute());

            await phone.WaitForAsync<SignInPage, SignInPageViewModel>();
            // The -1 defaults would show if either key was never stored; 0 and 1 are the stored
            // stage and page for sign-in.
            Assert.Equal((0, 1), (Preferences.Get("currentStage", -1), Preferences.Get("currentPage", -1)));
        }

        [Fact]
        public async Task WalkthroughReopenedFromAboutGoesBackWithoutTouchingTheStage()
        {
            var phone = await PhoneApp.StartAsync();
            var signIn = await ToSignInAsync(phone);
            await Device.InvokeOnMainThreadAsync(() => signIn.NavigateCommand.Execute("AboutPage"));
            var about = await phone.WaitForAsync<AboutPage, AboutPageViewModel>();
            await Device.InvokeOnMainThreadAsync(() => about.WalkthroughCommand.Execute());

            var walkthrough = await phone.WaitForAsync<WalkthroughCarouselPage, WalkthroughCarouselPageViewModel>();
            await Device.InvokeOnMainThreadAsync(() => walkthrough.SkipCommand.Execute());

            await phone.WaitForAsync<AboutPage, AboutPageViewModel>();
            // The walkthrough opened from About returns there and leaves the stage and page as
            // sign-in had set them.
            Assert.Equal((0, 1), (App.CurrentStage, App.CurrentPage));
        }

        [Fact]
        public async Task SigningInSyncsTheStoredProfileWithTheServiceAndTheApi()
        {
            // The seeded profile holds only a master key; signing in has to fill in the
            // organisation from it and save it back.
            var (_, _, user) = await SignInAsync("{\"CurrentMoMasterKey\":\"MK-DEMO\"}");

            Assert.Equal("Demo Hospital", SavedProfile.CurrentMO.Name);
            Assert.Equal(("Dr Test", user, Sub(user)), (App.UserProfile.Name, App.UserProfile.Email, App.UserProfile.UserGuid));
            // The API's profile for this user, keyed by the sub, must hold the master key too.
            Assert.Contains("MK-DEMO", await LocalServer.GetAsync("api/App/Profile?uniqueId=" + Sub(user)));
        }

        [Fact]
        public async Task ASignInWhoseUserCannotBeReadGoesOnWithTheLocalProfile()
        {
            // The sign-in service refuses the new session's token as soon as it is given (revoked at once).
            var (phone, registration, _) = await SignInAsync(beforeCallback: () => MessagingCenter.Subscribe<Prism.PrismApplicationBase>(typeof(OnboardingTests), "LoginSuccess",
                _ => Store.Update(d => d.AccessTokens.Remove(SecureStorage.GetAsync("access_token").Result))));
            // Removed at once so this subscription cannot revoke tokens in later tests.
            MessagingCenter.Unsubscribe<Prism.PrismApplicationBase>(typeof(OnboardingTests), "LoginSuccess");

            // The unreadable user still leaves the profile logged in, only without a name.
            Assert.Equal(UserState.LoggedIn, App.UserProfile.UserState);
            Assert.Null(App.UserProfile.Name);
        }

        [Fact]
        public async Task ARefusedSignInCodeTellsTheUserAndStaysOnSignIn()
        {
            var phone = await PhoneApp.StartAsync();
            var signIn = await ToSignInAsync(phone);
            var alerts = PlatformDialogs.Alerts.Count;

            // A code the store never issued, so exchanging it fails.
            Callback(phone, Constants.CognitoCallbackUrl + "?code=not-a-code");

            await PhoneApp.Until(() => PlatformDialogs.Alerts.Count > alerts);
            Assert.Equal(AppResources.LoginUnsuccessful, PlatformDialogs.Alerts.Last().Title);
            Assert.IsType<SignInPage>(await phone.SettledAsync());
            // IsBusy is cleared after the failure so sign-in can be tried again.
            Assert.False(signIn.IsBusy);
        }

        [Fact]
        public async Task ContinuingAnonymouslyTakesAnIdentityFromThePoolOnlyWhenConfirmed()
        {
            var phone = await PhoneApp.StartAsync();
            var signIn = await ToSignInAsync(phone);
            // First the confirm dialog is declined.
            Answer(false);
            await Device.InvokeOnMainThreadAsync(() => signIn.SkipAuthCommand.Execute());
            // An empty queue means the dialog was shown and took the queued answer.
            await PhoneApp.Until(() => PlatformDialogs.AlertAnswers.IsEmpty);
            Assert.IsType<SignInPage>(await phone.SettledAsync());
            // A declined confirm takes no identity, so nothing is stored under identity_id.
            Assert.Null(await SecureStorage.GetAsync("identity_id"));

            Answer(true);
            await Device.InvokeOnMainThreadAsync(() => signIn.SkipAuthCommand.Execute());

            await phone.WaitForAsync<RegistrationPage, RegistrationPageViewModel>(30);
            Assert.Equal(UserState.Anonymous, SavedProfile.UserState);
            // The anonymous profile's UserGuid is the identity id kept in secure storage.
            Assert.Equal(await SecureStorage.GetAsync("identity_id"), SavedProfile.UserGuid);
            // The identity taken belongs to the configured identity pool.
            Assert.Equal(Constants.AwsIdentityPoolId, Store.Update(d => d.Identities.Single(i => i.IdentityId == SavedProfile.UserGuid)).IdentityPoolId);
        }

        [Fact]
        public async Task AnExpiredAccessTokenIsRefreshedBeforeTheProfileIsSaved()
        {
            var (_, edit, user) = await SignInAndEditProfileAsync();
            var oldToken = await SecureStorage.GetAsync("access_token");
            // Stored as JSON, like the app's own value, and two hours back, so the token counts as
            // expired.
            Preferences.Set("accessTokenCreated", JsonConvert.SerializeObject(DateTime.UtcNow.AddHours(-2)));

            await Device.InvokeOnMainThreadAsync(() => edit.UserName = "Dr Refreshed");
            await Device.InvokeOnMainThreadAsync(() => edit.SaveCommand.Execute());

            // The new name reaches the store only if the save went through after the token was
            // renewed.
            await PhoneApp.Until(() => Store.Update(d => d.Users.First(u => u.Username == user).Attributes["name"]) == "Dr Refreshed");
            // A refreshed token replaces the old one in secure storage.
            Assert.NotEqual(oldToken, await SecureStorage.GetAsync("access_token"));
            Assert.True(await AmazonCognitoHelper.IsAccessTokenValid());
        }

        [Fact]
        public async Task ASessionThatCannotBeRenewedLeadsBackToSignIn()
        {
            var (phone, edit, _) = await SignInAndEditProfileAsync();
            var (access, refresh) = (await SecureStorage.GetAsync("access_token"), await SecureStorage.GetAsync("refresh_token"));
            // A single & evaluates both removals even when the first returns false.
            Store.Update(d => d.AccessTokens.Remove(access) & d.RefreshTokens.Remove(refresh)); // revoked

            await Device.InvokeOnMainThreadAsync(() => edit.UserName = "Dr Expired");
            await Device.InvokeOnMainThreadAsync(() => edit.SaveCommand.Execute());

            await phone.WaitForAsync<SignInPage, SignInPageViewModel>();
            // A failed renewal marks the profile as expired before returning to sign-in.
            Assert.Equal(UserState.LoginExpired, App.UserProfile.UserState);
            Assert.Contains(CrossToastPopUp.Shown, t => t.Message.StartsWith("Session expired"));
        }

        /// <summary>
        /// Builds a push message whose "message" data is the JSON the service parses, and hands it
        /// straight to the messaging service. Each message's type and summary come from the caller.
        /// </summary>
        static void Push(int id, string type, string content) => new MyFirebaseMessagingService().OnMessageReceived(new RemoteMessage(id.ToString(),
            new Dictionary<string, string> { ["message"] = JsonConvert.SerializeObject(new { Id = id, Created = DateTimeOffset.UtcNow, ShortCode = "_", MessageType = type, MessageAction = "AD", Summary = type, Content = content }) }));

        [Fact]
        public async Task RegistrationPicksFromPushedLookupsAndARestartResumesOnTheNextScreen()
        {
            var phone = await PhoneApp.StartAsync();
            // The assertions below show the mapping: GR fills grades (Consultant), PR fills
            // professions (Id 8) and PA fills practice areas (Id 9).
            Push(501, "GR", "{\"Id\":7,\"Title\":\"Consultant\"}");
            Push(502, "PR", "{\"Id\":8,\"Title\":\"Pharmacist\"}");
            Push(503, "PA", "{\"Id\":9,\"Title\":\"Microbiology\"}");
            // Each push is stored by the messaging service, so the wait ends once all three tables
            // hold a row.
            await PhoneApp.Until(() => { using var db = new DataContext(); return db.PracticeAreas.Any() && db.Grades.Any() && db.Professions.Any(); });
            // Confirms the anonymous-sign-in dialog in advance.
            Answer(true);
            var signIn = await ToSignInAsync(phone);
            await Device.InvokeOnMainThreadAsync(() => signIn.SkipAuthCommand.Execute());
            var registration = await phone.WaitForAsync<RegistrationPage, RegistrationPageViewModel>(30);
            await PhoneApp.Until(() => registration.PracticeAreas.Count == 1);

            // Each lookup is chosen through its named combo box, as a user would, so the page's
            // bindings reach the view model.
            foreach (var (name, item) in new (string, object)[] { ("grades", registration.Grades[0]), ("professions", registration.Professions[0]), ("area", registration.PracticeAreas[0]) })
                await Device.InvokeOnMainThreadAsync(() => phone.Showing.FindByName<SfComboBox>(name).SelectedItem = item);
            Assert.True(registration.ContinueEnabled);
            await Device.InvokeOnMainThreadAsync(() => registration.ContinueCommand.Execute());

            await phone.WaitForAsync<MoDescriptionPage, MoDescriptionPageViewModel>();
            // The grade is saved as an object, while profession and practice area are saved by id.
            Assert.Equal(("Consultant", 8, 9), (SavedProfile.Grade.Title, SavedProfile.ProfessionId, SavedProfile.PracticeAreaId));
            // A second start on the same AppData resumes on the next onboarding screen instead of
            // the walkthrough.
            await (await PhoneApp.StartAsync(phone.AppData)).WaitForAsync<MoDescriptionPage, MoDescriptionPageViewModel>();
        }

        [Fact]
        public async Task MexPagesCheckTheEmailAndListTheUnitsOfTheChosenInstitutionRegionAndCareLevel()
        {
            // No route of this (MG) app reaches them: opened directly, on what the MX steps before store.
            var phone = await PhoneApp.StartAsync(prepare: _ => Preferences.Set("UserProfile",
                "{\"Institution\":{\"Id\":3,\"MasterKey\":\"ORG-DEMO\"},\"Region\":{\"Id\":1},\"LevelOfCare\":{\"Id\":2}}"));
            var signIn = await ToSignInAsync(phone);
            // The page is opened by name, since the seeded Institution, Region and LevelOfCare
            // stand in for the earlier steps.
            await Device.InvokeOnMainThreadAsync(() => signIn.NavigateCommand.Execute("MexAboutYouPage"));
            var about = await phone.WaitForAsync<MexAboutYouPage, MexAboutYouPageViewModel>();
            await Device.InvokeOnMainThreadAsync(() => about.EmailEntryText = "not an email@");
            // A malformed address sets the error flag, and a valid one clears it.
            Assert.True(about.EmailAddressHasError);
            await Device.InvokeOnMainThreadAsync(() => about.EmailEntryText = "sam@example.org");
            Assert.False(about.EmailAddressHasError);

            await Device.InvokeOnMainThreadAsync(() => about.NavigateCommand.Execute("MexMedicalUnitPage"));
            var units = await phone.WaitForAsync<MexMedicalUnitPage, MexMedicalUnitPageViewModel>();
            // MedicalUnits stays null until the units for the seeded institution, region and care
            // level have loaded.
            await PhoneApp.Until(() => units.MedicalUnits != null);
            Assert.Equal(new[] { "Demo Hospital" }, units.MedicalUnits.Select(u => u.SiteName));
            await Device.InvokeOnMainThreadAsync(() => units.SelectedMedicalUnit = units.MedicalUnits[0]);
            Assert.True(units.IsEnabled);
            // Choosing a unit saves its id, 10 for Demo Hospital, in the profile.
            Assert.Equal(10, SavedProfile.MedicalUnitId);
        }

        /// <summary>Restarts on the organisation screen the onboarding stored.</summary>
        static async Task<(PhoneApp Phone, SelectMoPageViewModel Select)> StartOnSelectMoAsync(Action<string> prepare = null)
        {
            var phone = await PhoneApp.StartAsync(prepare: appData =>
            {
                // The caller's preparation runs first, then the stage and page are set.
                prepare?.Invoke(appData);
                // Stage 2 with page 1 resumes on SelectMoPage.
                Preferences.Set("currentStage", 2);
                Preferences.Set("currentPage", 1);
            });
            var select = await phone.WaitForAsync<SelectMoPage, SelectMoPageViewModel>();
            // Waits for the initial list of near sites.
            await PhoneApp.Until(() => select.SearchResults?.Count > 0);
            return (phone, select);
        }

        /// <summary>
        /// Text is typed into the search bar named MoSearchBar, which feeds the page's search.
        /// </summary>
        static Task Type(Page page, string text) => Device.InvokeOnMainThreadAsync(() => page.FindByName<SearchBar>("MoSearchBar").Text = text);

        static async Task ConfirmAsync(SelectMoPageViewModel select, string siteName)
        {
            // Tapping a result opens the confirmation popup, and Accept confirms the site.
            await Device.InvokeOnMainThreadAsync(() => select.ItemTappedCommand.Execute(select.SearchResults.First(s => s.Name == siteName)));
            await PhoneApp.Until(() => SfPopupLayout.Current?.IsOpen == true);
            await Device.InvokeOnMainThreadAsync(() => SfPopupLayout.Current.Accept());
        }

        [Fact]
        public async Task SelectMoListsNearSitesSearchesByNameAndSavesTheConfirmedSite()
        {
            var (phone, select) = await StartOnSelectMoAsync();
            // Near sites come first, with Demo Hospital ahead of Demo Community Hospital.
            Assert.Equal(new[] { "Demo Hospital", "Demo Community Hospital" }, select.SearchResults.Take(2).Select(s => s.Name));
            // Map markers mirror the results, one per site and in the same order.
            Assert.Equal(select.SearchResults.Select(s => s.Name), select.MapMarkers.Select(m => m.Label));
            // Selecting a marker on the map selects the matching site in the list.
            await Device.InvokeOnMainThreadAsync(() => ((ImageryLayer)phone.Showing.FindByName<SfMaps>("sfmap").Layers[0]).SelectMarker(select.MapMarkers[1]));
            Assert.Equal("Demo Community Hospital", select.SelectedListItem.Name);

            var nearSites = select.SearchResults;
            await Type(phone.Showing, "No");
            await Task.Delay(1000);
            // A two-letter term starts no search, so the same list instance is still in place
            // after the pause.
            Assert.Same(nearSites, select.SearchResults);
            await Type(phone.Showing, "Northfield");
            // The near-site list is replaced once the name search returns.
            await PhoneApp.Until(() => select.SearchResults != nearSites);
            Assert.All(select.SearchResults, s => Assert.StartsWith("Northfield", s.Name));
            // The map centres on the first result's coordinates.
            await PhoneApp.Until(() => select.GeoLocation == new Point(53.3811, -1.4701));
            // A first result without coordinates centres the map on the default place.
            await Type(phone.Showing, "Ambulance");
            // With no coordinates on the first result, the map falls back to the default point
            // 52.637494, -1.125598.
            await PhoneApp.Until(() => select.GeoLocation == new Point(52.637494, -1.125598));
            await Type(phone.Showing, "Northfield");
            await PhoneApp.Until(() => select.SearchResults.Any(s => s.Name == "Northfield General Hospital"));

            await ConfirmAsync(select, "Northfield General Hospital");

            await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            // Confirming saves both the master key and the site as CurrentMO, then opens its guide
            // list.
            Assert.Equal(("MK-NFH-GEN", "Northfield General Hospital"), (SavedProfile.CurrentMoMasterKey, SavedProfile.CurrentMO.Name));
        }

        [Fact]
        public async Task GuidesOfALegacyInstallAreOfferedAndRestoredWhenTheSiteIsConfirmed()
        {
            var (phone, select) = await StartOnSelectMoAsync(appData =>
            {
                // A readable legacy guide, with trust shortname RDM and guide code ABX.
                var legacy = Directory.CreateDirectory(Path.Combine(appData, "legacy", "abx")).FullName;
                File.WriteAllText(Path.Combine(legacy, "info.json"), "{\"trust\":{\"shortname\":\"RDM\"},\"guide\":{\"code\":\"ABX\"}}");
                // Others of the old install that can't be read are passed over.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(appData, "legacy", "cut")).FullName, "info.json"), "{\"trust\":");
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(appData, "legacy", "bare")).FullName, "info.json"), "{\"guide\":{\"code\":\"X\"}}");
            });
            Assert.Equal(("RDM", "ABX"), (App.OldGuideInfoList.Single().TrustShortCode, App.OldGuideInfoList.Single().GuideCode));
            // Answers yes to the restore prompt shown after confirming.
            Answer(true);

            await ConfirmAsync(select, "Demo Hospital");

            var myGuides = await phone.WaitForAsync<SelectPackagePage, SelectPackagePageViewModel>(60);
            // The restore prompt must have been the last alert, and it leads to My guides.
            Assert.Equal("Restore existing guides?", PlatformDialogs.Alerts.Last().Title);
            await PhoneApp.Until(() => myGuides.Packages?.Count > 0);
            // The legacy RDM/ABX guide is restored as guide 1000.
            Assert.Equal(new[] { 1000 }, myGuides.Packages.Select(p => p.GuideId));
        }

        [Fact]
        public async Task ALegacyInstallWithNothingToRestoreGoesOnToTheGuideList()
        {
            // The legacy guide RZZ/OLD has nothing to restore for this site.
            var (phone, select) = await StartOnSelectMoAsync(appData => File.WriteAllText(
                Path.Combine(Directory.CreateDirectory(Path.Combine(appData, "legacy", "old")).FullName, "info.json"), "{\"trust\":{\"shortname\":\"RZZ\"},\"guide\":{\"code\":\"OLD\"}}"));
            Assert.Single(App.OldGuideInfoList);

            await ConfirmAsync(select, "Demo Hospital");

            // With nothing restorable, confirming goes on to the guide list as usual.
            await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            Assert.Equal("MK-DEMO", SavedProfile.CurrentMoMasterKey);
        }
    }
}
