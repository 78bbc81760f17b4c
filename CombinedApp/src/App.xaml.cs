/*
 * Starts the app and holds its shared state. Prism runs RegisterTypes first to fill the container,
 * then OnInitialized runs. OnInitialized migrates the database, loads the Mexico lookup tables for
 * the MX app and restores the static properties from Preferences. It then resolves the platform
 * helpers, loads the old guide list, subscribes to the platform's messages and lets the startup
 * page service open the first page. Pages and services across the app read and write the static
 * properties. Sign-in arrives as a "UserLoggedIn" message, and its redirect text is traded for
 * tokens before the login success page opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CognitoIdentity;
using CombinedApp.ApiClient;
using CombinedApp.ApiClient.Polly;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Models;
using CombinedApp.Services;
using CombinedApp.ViewModels;
using CombinedApp.Views;
using CombinedApp.Views.Content;
using CombinedApp.Views.Login;
using CombinedApp.Views.MO;
using CombinedApp.Views.Package;
using CombinedApp.Views.Register;
using CombinedApp.Views.Tools;
using CombinedApp.Views.User;
using CombinedApp.Views.Walkthrough;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Prism;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp
{
    /// <summary>
    /// The application: app-wide state (restored from Preferences at start), the container
    /// registrations, the first page and the platform's MessagingCenter messages.
    /// </summary>
    public partial class App : Prism.DryIoc.PrismApplication
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaced by RestoreState at start; this class writes it back to Preferences under
        /// "UserProfile" whenever it changes the sign-in state.
        /// </summary>
        public static UserProfile UserProfile { get; set; } = new UserProfile();

        /// <summary>
        /// Highest event id seen per short code ("_" for core) and message type.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> MaxEvents { get; set; } = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Restored from "currentStage"; 0 when nothing is saved.
        /// </summary>
        public static int CurrentStage { get; set; }

        /// <summary>
        /// Restored from "currentPage"; 0 when nothing is saved.
        /// </summary>
        public static int CurrentPage { get; set; }

        /// <summary>
        /// Filled from the database at start only for the MX app; for the others it stays an empty
        /// model.
        /// </summary>
        public static MexicoDataModel MexicoData { get; set; } = new MexicoDataModel();

        /// <summary>
        /// Starts with an empty, non-null PublisherSites list, so it can be enumerated before any
        /// guide list is loaded.
        /// </summary>
        public static ActiveGuidesResponse ActiveGuides { get; set; } = new ActiveGuidesResponse { PublisherSites = new List<ActiveSiteModel>() };

        /// <summary>
        /// Restored from the saved latitude and longitude; with none saved it is the point 0, 0.
        /// </summary>
        public static Location CurrentLocation { get; set; }

        /// <summary>
        /// Null until some page or service sets it.
        /// </summary>
        public static List<PackageRowList> SearchList { get; set; }

        /// <summary>
        /// Server copies of the profile, bookmarks and notes carry only their interface's members.
        /// </summary>
        public static JsonSerializerSettings ServerProfileJsonSettings { get; } = new JsonSerializerSettings { ContractResolver = new InterfaceContractResolver(typeof(IServerProfile)) };

        public static JsonSerializerSettings ServerBookmarkJsonSettings { get; } = new JsonSerializerSettings { ContractResolver = new InterfaceContractResolver(typeof(IServerBookmark)) };

        public static JsonSerializerSettings ServerNoteJsonSettings { get; } = new JsonSerializerSettings { ContractResolver = new InterfaceContractResolver(typeof(IServerNote)) };

        /// <summary>
        /// Set by the "RefreshedToken" message and not saved, so after each start it is null until
        /// the platform sends a token.
        /// </summary>
        public static string DeviceToken { get; set; }

        /// <summary>
        /// Restored from "endpointArn"; null when nothing is saved.
        /// </summary>
        public static string EndpointArn { get; set; }

        /// <summary>
        /// Combines the platform's app data folder with AppSettings.DatabaseName on each read.
        /// </summary>
        public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, AppSettings.DatabaseName);

        public static bool IsAnimating { get; set; }

        public static bool HasNoGuidesAlertBeenDisplayed { get; set; }

        /// <summary>
        /// Restored from the key "LocationRequested", which is spelt differently from the property.
        /// </summary>
        public static bool LocationReuested { get; set; }

        /// <summary>
        /// Restored from "coreFiles"; false when nothing is saved.
        /// </summary>
        public static bool CoreFilesComplete { get; set; }

        /// <summary>
        /// True from start and on resume, and false while the app sleeps.
        /// </summary>
        public static bool IsInForeground { get; set; }

        /// <summary>
        /// Replaced in OnInitialized with the list that the guide service builds.
        /// </summary>
        public static List<CmsMigrationRequestModel> OldGuideInfoList { get; set; } = new List<CmsMigrationRequestModel>();

        /// <summary>
        /// Partner app links per short code, so each is asked for once per run.
        /// </summary>
        public static Dictionary<string, string> RedirectCache { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The three helpers are resolved from the container in OnInitialized and are null until
        /// then.
        /// </summary>
        public static IKeyboardManager KeyboardManager { get; set; }

        public static IBrowserLauncher BrowserLauncher { get; set; }

        public static IAppChecker AppChecker { get; set; }

        /// <summary>
        /// The platform's initializer lets each platform add its own registrations.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Each step depends on the ones above it. Tables are read after migration, state is
        /// restored before the token handler reads UserProfile, and navigation runs last, after all
        /// state is in place. Being async void, the method returns to Prism at its first await.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads App.xaml and its resources before the theme is set.
            InitializeComponent();
            Globals.SetTheme();
            IsInForeground = true;

            // The profile serialises its current guide, whose site lists its packages again.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

            // This context is made here, outside the container, and is disposed once the lookup
            // lists are read.
            using (var db = new DataContext())
            {
                // Applies pending migrations, creating the database on first run, so the tables
                // exist before they are read.
                db.Database.Migrate();
                // The Mexico profile pages pick from the lookup tables that push events fill.
                if (AppConfig.CurrentAppName == AppName.MX)
                {
                    // ToList copies each table while the context is open; later database changes
                    // do not reach these lists unless MexicoData is replaced.
                    MexicoData = new MexicoDataModel
                    {
                        Institutions = db.Institutiona.ToList(), Delegations = db.Delegations.ToList(), LevelsOfCare = db.LevelsOfCare.ToList(),
                        ProfileTypes = db.ProfileTypes.ToList(), Categories = db.Categories.ToList(), CategorySpecialities = db.CategorySpecialities.ToList(),
                        CategoryServiceTypes = db.CategoryServiceTypes.ToList(), Genders = db.Genders.ToList(), AgeRanges = db.AgeRanges.ToList()
                    };
                }
            }

            // Runs before the subscriptions below, since the "RefreshedToken" handler reads
            // UserProfile.CurrentShortCode.
            RestoreState();

            // Resolved once and kept in the static properties for later reads.
            KeyboardManager = Container.Resolve<IKeyboardManager>();
            BrowserLauncher = Container.Resolve<IBrowserLauncher>();
            AppChecker = Container.Resolve<IAppChecker>();

            // Awaited, so the list is in place before the subscriptions and the first page.
            OldGuideInfoList = await Container.Resolve<IGuideService>().PopulaeteOldGuidesList();

            SubscribeToMessages();

            await Container.Resolve<IStartupPageService>().NavigateToCorrectGuidePage();
        }

        /// <summary>
        /// Reads back what the pages and services store in Preferences, so a restart carries on
        /// where the user left off.
        /// </summary>
        private static void RestoreState()
        {
            // The ?? fallbacks give a fresh profile and an empty event map when the saved JSON
            // deserialises to null.
            UserProfile = JsonConvert.DeserializeObject<UserProfile>(Preferences.Get("UserProfile", "")) ?? new UserProfile();
            MaxEvents = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(Preferences.Get("maxEvents", "")) ?? new Dictionary<string, Dictionary<string, int>>();
            CurrentStage = Preferences.Get("currentStage", 0);
            CurrentPage = Preferences.Get("currentPage", 0);
            CoreFilesComplete = Preferences.Get("coreFiles", false);
            EndpointArn = Preferences.Get("endpointArn", null);
            LocationReuested = Preferences.Get("LocationRequested", false);
            // The location is rebuilt from two saved doubles; nothing else about it is kept.
            CurrentLocation = new Location(Preferences.Get("latitude", 0d), Preferences.Get("longitude", 0d));
        }

        private void SubscribeToMessages()
        {
            // Keeps the token and starts the topic joins on the thread pool without awaiting them,
            // so the handler returns at once.
            MessagingCenter.Subscribe<PrismApplicationBase, string>(this, "RefreshedToken", (sender, token) =>
            {
                DeviceToken = token;
                // Push topics need the device's token, so they are joined once it arrives.
                Task.Run(async () =>
                {
                    var sns = Container.Resolve<IHorizonSnsService>();
                    await sns.SubscribeToCoreTopic();
                    // Uses the short code that is current when the token arrives; a later change
                    // of guide is not handled here.
                    await sns.SubscribeToMoTopic(UserProfile.CurrentShortCode);
                });
            });

            // Logs the launch data and records one NotificationLaunch metric for each message.
            MessagingCenter.Subscribe<PrismApplicationBase, string>(this, "NotificationLaunch", async (sender, extras) =>
            {
                Logger.Info($"Launched from notification: {extras}");
                await Container.Resolve<IRecordMetric>().RecordMetric(MetricType.NotificationLaunch);
            });

            // Pushes are applied by the master-detail page (MasterDetailViewModelBase); before the
            // user reaches it, the lookup data the onboarding pages pick from is applied here. The
            // container subscribes, as that page removes the application's handlers for this message.
            MessagingCenter.Subscribe<PrismApplicationBase, EventMessage>(Container, "pushNotification", async (sender, message) =>
            {
                // MainPage is checked on each message, so once a MasterDetailPage is the main page
                // this handler does nothing.
                if (!(MainPage is MasterDetailPage))
                    await Container.Resolve<IEventProcessor>().ProcessEventMessage(message);
            });

            MessagingCenter.Subscribe<PrismApplicationBase, string>(this, "UnhandledException", (sender, error) =>
            {
                Logger.Error($"Unhandled exception: {error}");
            });

            MessagingCenter.Subscribe<PrismApplicationBase, string>(this, "UserLoggedIn", async (sender, callback) =>
            {
                // The callback holds the redirect's query or fragment text.
                await SignInWithCode(callback);
            });

            MessagingCenter.Subscribe<PrismApplicationBase>(this, "UserLoggedOut", sender =>
            {
                Logger.Info("Signed out of the hosted sign-in pages");
                // Only the sign-in state changes, and the whole profile is saved at once so that a
                // restart sees it.
                UserProfile.UserState = UserState.LoggedOut;
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(UserProfile));
            });
        }

        /// <summary>
        /// Exchanges the code from the sign-in redirect ("code=…&amp;state=…") for the user's tokens,
        /// stores them where AmazonCognitoHelper reads them and continues to the login page.
        /// </summary>
        private async Task SignInWithCode(string callback)
        {
            // Any failure below, whether in parsing, the token request or storage, is logged and
            // reported as "LoginFailed"; nothing is thrown to the message handler.
            try
            {
                // Splits the text into name=value pairs and takes the first "code" value, so
                // "?code=abc&state=xyz" gives "abc". First throws when there is no code pair, and
                // the catch handles it.
                var code = callback.TrimStart('?', '#').Split('&').Select(p => p.Split('='))
                    .First(p => p[0] == "code")[1];

                // Created for this request and disposed when the method ends.
                using var client = new HttpClient();
                // OAuth 2.0 authorization-code grant sent as a form post. The code is unescaped
                // here because FormUrlEncodedContent encodes it again, and the redirect URI must
                // match the one that sign-in started with.
                var response = await client.PostAsync(Constants.CognitoTokenUrl, new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "authorization_code" },
                    { "client_id", Constants.CognitoClientId },
                    { "code", Uri.UnescapeDataString(code) },
                    { "redirect_uri", Constants.CognitoCallbackUrl }
                }));
                // A non-success status throws here, so no tokens are stored from an error reply.
                response.EnsureSuccessStatusCode();
                var tokens = JObject.Parse(await response.Content.ReadAsStringAsync());

                // Tokens go to SecureStorage under these names; a missing field casts to null.
                await SecureStorage.SetAsync("access_token", (string)tokens["access_token"]);
                await SecureStorage.SetAsync("refresh_token", (string)tokens["refresh_token"]);
                await SecureStorage.SetAsync("id_token", (string)tokens["id_token"]);
                // expires_in is a number of seconds; the cast stores it as text, so 3600 becomes
                // "3600".
                await SecureStorage.SetAsync("token_expires_in", (string)tokens["expires_in"]);
                // The UTC issue time is kept as JSON text, to be paired with token_expires_in.
                Preferences.Set("accessTokenCreated", JsonConvert.SerializeObject(DateTime.UtcNow));

                // The profile is marked signed in and saved before any page reacts.
                UserProfile.UserState = UserState.LoggedIn;
                Preferences.Set("UserProfile", JsonConvert.SerializeObject(UserProfile));

                // Messages and navigation run on the main thread, since both reach the UI.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    MessagingCenter.Send<PrismApplicationBase>(this, "LoginSuccess");
                    // The leading slash makes this navigation absolute. Prism replaces the main
                    // page with a new navigation page holding LoginSuccessPage, found by the names
                    // registered in RegisterTypes.
                    var result = await NavigationService.NavigateAsync("/NavigationPage/LoginSuccessPage");
                    // A failed navigation is only logged.
                    if (!result.Success)
                    {
                        Logger.Error(result.Exception, "Nav error - LoginSuccessPage");
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Sign in failed");
                // Sent on the main thread, like LoginSuccess, for subscribers that touch the UI.
                await Device.InvokeOnMainThreadAsync(() => MessagingCenter.Send<PrismApplicationBase>(this, "LoginFailed"));
            }
        }

        protected override void OnSleep()
        {
            IsInForeground = false;
        }

        protected override void OnResume()
        {
            IsInForeground = true;
        }

        /// <summary>
        /// Prism calls this before OnInitialized. Register gives a new instance on each resolve,
        /// RegisterSingleton one instance for the app's life, and RegisterScoped one per scope.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Services
            containerRegistry.RegisterSingleton<RenreliaHttpClientFactory>();
            // NetworkService keeps no state, so a new instance per resolve behaves like a shared
            // one.
            containerRegistry.Register<INetworkService, NetworkService>();
            containerRegistry.Register<IHttpService, HttpService>();
            containerRegistry.Register<IProfileService, ProfileService>();
            containerRegistry.Register<IRecordMetric, RecordMetricService>();
            containerRegistry.Register<IPinService, PinService>();
            containerRegistry.Register<IMissingFileService, MissingFileService>();
            containerRegistry.Register<IEventProcessor, EventProcessor>();
            containerRegistry.Register<IContentLoaderService, ContentLoaderService>();
            containerRegistry.Register<IGuideService, GuideService>();
            containerRegistry.Register<IMetricsService, MetricsHelper>();
            containerRegistry.Register<IHorizonSnsService, HorizonSnsClient>();
            containerRegistry.Register<FileDownloadService>();
            containerRegistry.Register<IStartupPageService, StartupPageService>();
            containerRegistry.Register<IGuideUpdateService, GuideUpdateService>();
            // AmazonCognitoHelper.IdentityClient is read once here, and that same object is
            // returned on every resolve.
            containerRegistry.RegisterInstance<IAmazonCognitoIdentity>(AmazonCognitoHelper.IdentityClient);

            // Data: one DataContext per scope, shared by the repositories resolved from it
            containerRegistry.RegisterScoped<DataContext>();
            containerRegistry.Register<IActiveSiteRepository, ActiveSiteRepository>();
            containerRegistry.Register<IAgeRangeRepository, AgeRangeRepository>();
            containerRegistry.Register<IAppSiteRepository, AppSiteRepository>();
            containerRegistry.Register<IBookmarkRepository, BookmarkRepository>();
            containerRegistry.Register<ICalculatorRepository, CalculatorRepository>();
            containerRegistry.Register<ICategoryRepository, CategoryRepository>();
            containerRegistry.Register<ICategoryServiceTypeRepository, CategoryServiceTypeRepository>();
            containerRegistry.Register<ICategorySpecialityRepository, CategorySpecialityRepository>();
            containerRegistry.Register<IEventMessageRepository, EventMessageRepository>();
            containerRegistry.Register<IFileDownloadRepository, FileDownloadRepository>();
            containerRegistry.Register<IGenderRepository, GenderRepository>();
            containerRegistry.Register<IGradeRepository, GradeRepository>();
            containerRegistry.Register<IInstitutionRepository, InstitutionRepository>();
            containerRegistry.Register<ILevelOfCareRepository, LevelOfCareRespository>();
            containerRegistry.Register<IMetricRepository, MetricRepository>();
            containerRegistry.Register<INoteRepository, NoteRepository>();
            containerRegistry.Register<IPackageRepository, PackageRepository>();
            containerRegistry.Register<IPackageRowRepository, PackageRowRepository>();
            containerRegistry.Register<IPracticeAreaRepository, PracticeAreaRepository>();
            containerRegistry.Register<IProfessionRepository, ProfessionRepository>();
            containerRegistry.Register<IProfileTypeRepository, ProfileTypeRepository>();
            containerRegistry.Register<IRegionRepository, RegionRepository>();
            containerRegistry.Register<ISearchResultRepository, SearchResultRepository>();

            // Pages: the views sit in Views.<folder>, their view models in ViewModels
            containerRegistry.RegisterForNavigation<NavigationPage>();
            // RegisterForNavigation pairs each page with its view model. With no name given, it
            // registers the page under its class name, which is the name used in navigation URIs.
            containerRegistry.RegisterForNavigation<MainMasterDetailPage, MainMasterDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<MexMasterDetailPage, MexMasterDetailPageViewModel>();
            containerRegistry.RegisterForNavigation<MainTabbedPage, MainTabbedPageViewModel>();
            containerRegistry.RegisterForNavigation<SettingsView, SettingsViewViewModel>();
            containerRegistry.RegisterForNavigation<RedirectPage, RedirectPageViewModel>();
            containerRegistry.RegisterForNavigation<AboutPage, AboutPageViewModel>();
            containerRegistry.RegisterForNavigation<ContactPage, ContactPageViewModel>();
            containerRegistry.RegisterForNavigation<ContentListPage, ContentListPageViewModel>();
            containerRegistry.RegisterForNavigation<ContentListPageWithContent, ContentListPageWithContentViewModel>();
            containerRegistry.RegisterForNavigation<ContentWebViewPage, ContentWebViewPageViewModel>();
            containerRegistry.RegisterForNavigation<SignInPage, SignInPageViewModel>();
            // SignInWithCode reaches this page by name; renaming the class changes its navigation
            // key.
            containerRegistry.RegisterForNavigation<LoginSuccessPage, LoginSuccessPageViewModel>();
            containerRegistry.RegisterForNavigation<MexSiteGuideListPage, MexSiteGuideListPageViewModel>();
            containerRegistry.RegisterForNavigation<MoGuideListPage, MoGuideListPageViewModel>();
            containerRegistry.RegisterForNavigation<SelectMoPage, SelectMoPageViewModel>();
            containerRegistry.RegisterForNavigation<FindActivePackage, FindActivePackageViewModel>();
            containerRegistry.RegisterForNavigation<MedicalDevicePinPage, MedicalDevicePinPageViewModel>();
            containerRegistry.RegisterForNavigation<SecureGuidePage, SecureGuidePageViewModel>();
            containerRegistry.RegisterForNavigation<SelectPackagePage, SelectPackagePageViewModel>();
            containerRegistry.RegisterForNavigation<MexAboutYouPage, MexAboutYouPageViewModel>();
            containerRegistry.RegisterForNavigation<MexCSSPage, MexCSSPageViewModel>();
            containerRegistry.RegisterForNavigation<MexInstitutionPage, MexInstitutionPageViewModel>();
            containerRegistry.RegisterForNavigation<MexLevelOfCarePage, MexLevelOfCarePageViewModel>();
            containerRegistry.RegisterForNavigation<MexMedicalUnitPage, MexMedicalUnitPageViewModel>();
            containerRegistry.RegisterForNavigation<MexOOADPage, MexOOADPageViewModel>();
            containerRegistry.RegisterForNavigation<MexProfilePage, MexProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<MoDescriptionPage, MoDescriptionPageViewModel>();
            containerRegistry.RegisterForNavigation<PolicyWebView, PolicyWebViewViewModel>();
            containerRegistry.RegisterForNavigation<RegistrationPage, RegistrationPageViewModel>();
            containerRegistry.RegisterForNavigation<BookmarkListViewPage, BookmarkListViewPageViewModel>();
            containerRegistry.RegisterForNavigation<CalculatorListPage, CalculatorListPageViewModel>();
            containerRegistry.RegisterForNavigation<CalculatorWebViewPage, CalculatorWebViewPageViewModel>();
            containerRegistry.RegisterForNavigation<DrugListPage, DrugListPageViewModel>();
            containerRegistry.RegisterForNavigation<EditNotePage, EditNotePageViewModel>();
            containerRegistry.RegisterForNavigation<FeedbackPage, FeedbackPageViewModel>();
            containerRegistry.RegisterForNavigation<MessageListPage, MessageListPageViewModel>();
            containerRegistry.RegisterForNavigation<NoteListViewPage, NoteListViewPageViewModel>();
            containerRegistry.RegisterForNavigation<ToolsPage, ToolsPageViewModel>();
            containerRegistry.RegisterForNavigation<ConfirmDeleteUserProfilePage, ConfirmDeleteUserProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<DeleteUserProfilePage, DeleteUserProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<EditUserProfilePage, EditUserProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<MexEditProfilePage, MexEditProfilePageViewModel>();
            containerRegistry.RegisterForNavigation<WalkthroughCarouselPage, WalkthroughCarouselPageViewModel>();
        }
    }
}
