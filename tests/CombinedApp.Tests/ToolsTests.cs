/*
 * Drives the app end to end as a user on a phone would. Each test starts the app, optionally signs
 * in, installs and opens a guide from the local server, and then taps through menus, toolbars,
 * lists and buttons on the main thread, using PhoneApp.Until to wait for the view model of each
 * page it expects. Results are checked in the view models, in the local database through Stored,
 * in the signed-in user's attributes on the identity service, and in the recorded toasts, mails
 * and started activities. Controls are found by walking the logical element tree down from the
 * page that is showing.
 */
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Android.Content;
using Android.OS;
using CombinedApp.DAL;
using CombinedApp.Droid.Helpers;
using CombinedApp.Droid.Services;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Resources;
using CombinedApp.Services;
using CombinedApp.ViewModels;
using CombinedApp.Views.Content;
using Newtonsoft.Json;
using Prism.Ioc;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Toasts = Plugin.Toast.CrossToastPopUp;

namespace CombinedApp.Tests
{
    public class ToolsTests
    {
        /// <summary>Starts the app (signed in as a new user through the phone's sign-in callback, when asked), gets a
        /// guide through the app's update check and opens it as LoadPackage does (a second guide: pass the phone).</summary>
        static async Task<PhoneApp> StartWithGuideAsync(bool signedIn = false, PhoneApp phone = null, string shortCode = "DEMO", int guideId = 1000, int packageId = 2000)
        {
            // When a phone is passed in, the start and the sign-in are skipped, and only a further
            // guide is fetched and opened on that phone.
            if (phone == null)
            {
                phone = await PhoneApp.StartAsync();
                if (signedIn)
                {
                    // A fresh address on each run keeps the seeded user from clashing with users
                    // seeded by other tests.
                    var user = $"tools-{Guid.NewGuid():N}@example.org";
                    new CognitoLocalStore().SeedUser(user, "Tools1!", new Dictionary<string, string> { ["email"] = user, ["name"] = "Tools User" });
                    // Redirects are not followed, so the login's Location header, which holds the
                    // callback URL with its query, can be handed to the callback activity.
                    using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                    var login = await client.GetAsync($"{LocalServer.Url}login?client_id={Constants.CognitoClientId}&redirect_uri={Constants.CognitoCallbackUrlEscaped}&username={Uri.EscapeDataString(user)}&password=Tools1!");
                    // The redirect URL reaches OidcCallbackActivity in an ActionView intent, and
                    // the activity's creation is driven by hand through the instrumentation.
                    var callback = phone.Instrumentation.NewActivity(typeof(OidcCallbackActivity), new Intent(Intent.ActionView, Android.Net.Uri.Parse(login.Headers.Location.ToString())));
                    phone.Instrumentation.CallActivityOnCreate(callback, new Bundle());
                    // Sign-in completes asynchronously, so the test waits until the profile has a
                    // UserGuid and then lets the navigation that follows settle.
                    await PhoneApp.Until(() => App.UserProfile.UserGuid != null);
                    await phone.SettledAsync();
                }
            }
            // The response is handed to the guide update service just as the app handles it, with
            // the guide id as the only requested guide.
            var updates = await Resolve<IHttpService>().UpdateCheckWrapper(shortCode, guideId, 0);
            var guides = Resolve<IGuideUpdateService>();
            Assert.True(await guides.ProcessGuideUpdateResponse(updates, false, new List<int> { guideId }));
            // Processing starts downloads in the download manager, and WhenIdle waits for them to
            // finish before the package is loaded.
            await ((AndroidDownloadTaskManager)Resolve<IDownloadTaskManager>()).WhenIdle();
            // LoadPackage navigates, so it is run on the main thread.
            await Device.InvokeOnMainThreadAsync(() => guides.LoadPackage(guideId, packageId));
            // The guide counts as open once a content list is showing and the profile names this
            // guide as current.
            await PhoneApp.Until(() => phone.Showing is ContentListPage && App.UserProfile.CurrentGuideId == guideId);
            return phone;
        }

        static T Resolve<T>() => ContainerLocator.Container.Resolve<T>();

        static T Stored<T>(Func<DataContext, T> read)
        {
            using var db = new DataContext();
            return read(db);
        }

        /// <summary>
        /// Walks depth first, with each parent before its children, over LogicalChildren, so the
        /// result holds e and every element below it.
        /// </summary>
        internal static IEnumerable<Element> Tree(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// Single throws if the showing page has no control of type T or more than one, so this
        /// helper only suits pages with exactly one editor, entry or picker.
        /// </summary>
        static T Find<T>(PhoneApp phone) => Tree(phone.Showing).OfType<T>().Single();

        /// <summary>
        /// Picks the first visible button whose text matches exactly, and invokes it through
        /// IButtonController.SendClicked as a tap would.
        /// </summary>
        static Task TapButton(Element root, string text) => Device.InvokeOnMainThreadAsync(() => ((IButtonController)Tree(root).OfType<Button>().First(b => b.Text == text && b.IsVisible)).SendClicked());

        /// <summary>
        /// Menu entries are buttons on the Master (flyout) side of the master-detail page that the
        /// activity shows.
        /// </summary>
        static Task Menu(PhoneApp phone, string text) => TapButton(((MasterDetailPage)phone.Activity.ShownPage).Master, text);

        /// <summary>
        /// Activate runs the toolbar item as a tap would; First throws if no toolbar item on the
        /// showing page has this text.
        /// </summary>
        static Task Toolbar(PhoneApp phone, string text) => Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)phone.Showing.ToolbarItems.First(t => t.Text == text)).Activate());

        /// <summary>Taps the row with this title (the list's SelectedItem) and waits for the page it opens.</summary>
        static async Task<T> OpenAsync<T>(PhoneApp phone, string title, string list = "NavItemsCollection")
        {
            // Using dynamic lets one helper serve any list control that has ItemsSource and
            // SelectedItem, with rows that expose a Title.
            dynamic view = phone.Showing.FindByName<View>(list);
            // The list is filled after the page appears, so the selection waits until the source
            // is set.
            await PhoneApp.Until(() => view.ItemsSource != null);
            // First throws when no row has this title; the selection is set on the main thread
            // because the page reacts to it by navigating.
            await Device.InvokeOnMainThreadAsync(() => view.SelectedItem = ((IEnumerable<object>)view.ItemsSource).First(r => ((dynamic)r).Title == title));
            return await Showing<T>(phone);
        }

        static async Task<T> Showing<T>(PhoneApp phone)
        {
            // Pages are matched by their view model; the null-conditional covers moments when no
            // page is showing.
            await PhoneApp.Until(() => phone.Showing?.BindingContext is T);
            return (T)phone.Showing.BindingContext;
        }

        static async Task<T> ToolAsync<T>(PhoneApp phone, string text)
        {
            // The tools sit on the second tab of the detail TabbedPage, so that tab is selected
            // before the tool's button is searched for.
            var tabs = (TabbedPage)((MasterDetailPage)phone.Activity.ShownPage).Detail;
            await Device.InvokeOnMainThreadAsync(() => tabs.CurrentPage = tabs.Children[1]);
            await TapButton(phone.Showing, text);
            return await Showing<T>(phone);
        }

        static async Task<ContentWebViewPageViewModel> OpenDrugAsync(PhoneApp phone)
        {
            // The drug list is reached from the tools tab, and its Amoxicillin row opens that
            // drug's content page.
            await ToolAsync<DrugListPageViewModel>(phone, AppResources.DrugList);
            return await OpenAsync<ContentWebViewPageViewModel>(phone, "Amoxicillin");
        }

        /// <summary>
        /// Reads one attribute of the signed-in user from the identity service, using the access
        /// token the app stored, so tests can see what the app saved to the profile. The result is
        /// null when the attribute is absent.
        /// </summary>
        static async Task<string> SignedInAttributeAsync(string name) => (await AmazonCognitoHelper.IdentityClientProvider.GetUserAsync(
            new GetUserRequest { AccessToken = await SecureStorage.GetAsync("access_token") })).UserAttributes.FirstOrDefault(a => a.Name == name)?.Value;

        [Fact]
        public async Task DrugListListsTheGuidesDrugsAndATapOpensTheDrugsPage()
        {
            var phone = await StartWithGuideAsync();
            var page = await OpenDrugAsync(phone);
            // NavigationStack[^2] is the page beneath the drug page, which is the drug list it was
            // opened from.
            Assert.Equal(new[] { "Amoxicillin" }, ((DrugListPageViewModel)phone.Showing.Navigation.NavigationStack[^2].BindingContext).DrugItems.Select(d => d.Title));
            Assert.Equal("g1000-amox", page.ParentItem.UniqueId);
        }

        [Fact]
        public async Task CalculatorOpensItsCoreFilePageAfterTheMedicalDevicePinWhichIsThenRemembered()
        {
            var phone = await StartWithGuideAsync();
            var calculators = await ToolAsync<CalculatorListPageViewModel>(phone, AppResources.Calculators);
            // Calculators stays null until the list has loaded.
            await PhoneApp.Until(() => calculators.Calculators != null);
            Assert.Equal(new[] { "Creatinine clearance" }, calculators.Calculators.Select(c => c.Title));

            // Opening a calculator goes first to the medical-device PIN page.
            var pin = await OpenAsync<MedicalDevicePinPageViewModel>(phone, "Creatinine clearance", "CalculatorsCollection");
            await Device.InvokeOnMainThreadAsync(() => pin.PinCode = "2468");
            await Device.InvokeOnMainThreadAsync(() => pin.SubmitCommand.Execute());
            var calculator = await Showing<CalculatorWebViewPageViewModel>(phone);
            // The calculator's HTML must be written under the app data folder and loaded from
            // there through a file URL.
            var file = Path.Combine(phone.AppData, "calc", "crcl.html");
            Assert.Equal("file://" + file, calculator.HtmlSource.Url);
            Assert.True(File.Exists(file));

            // Going back and opening the same calculator must reach the calculator page directly;
            // OpenAsync waits only for that view model, so a second PIN prompt would stall the
            // wait.
            await Device.InvokeOnMainThreadAsync(() => phone.Showing.Navigation.PopAsync());
            await Showing<CalculatorListPageViewModel>(phone);
            await OpenAsync<CalculatorWebViewPageViewModel>(phone, "Creatinine clearance", "CalculatorsCollection");
        }

        [Fact]
        public async Task BookmarksFromContentPagesAreListedOpenedReorderedDeletedAndKeptInTheProfile()
        {
            var phone = await StartWithGuideAsync(signedIn: true);
            await OpenAsync<ContentListPageWithContentViewModel>(phone, "Infections");
            // UTI is opened twice, so its bookmark is set and then removed, which is why a
            // "Bookmark removed" toast is expected later; Pneumonia stays bookmarked.
            foreach (var title in new[] { "Pneumonia", "UTI", "UTI" })
            {
                var content = await OpenAsync<ContentWebViewPageViewModel>(phone, title);
                await PhoneApp.Until(() => content.HtmlSource != null);
                // Read on the main thread, after the flag the page posted there while loading.
                var bookmarked = await Device.InvokeOnMainThreadAsync(() => content.IsBookmarked);
                await Toolbar(phone, "Bookmark");
                // The wait looks for a change from the state read before the tap, not for a fixed
                // value.
                await PhoneApp.Until(() => content.IsBookmarked != bookmarked);
                await Device.InvokeOnMainThreadAsync(() => phone.Showing.Navigation.PopAsync());
                await Showing<ContentListPageWithContentViewModel>(phone);
            }
            Assert.Contains(Toasts.Shown, t => t.Message == "Bookmark removed");
            var amoxicillin = await OpenDrugAsync(phone);
            await Toolbar(phone, "Bookmark");
            string saved = null;
            // The profile attribute is polled, blocking on .Result inside the condition, until the
            // drug's bookmark appears. The same read then shows that Pneumonia was kept and UTI
            // dropped.
            await PhoneApp.Until(() => (saved = SignedInAttributeAsync("custom:Bookmarks").Result)?.Contains("g1000-amox") == true);
            Assert.Contains("g1000-pneumonia", saved);
            Assert.DoesNotContain("g1000-uti", saved);

            await Menu(phone, "Bookmarks");
            var bookmarks = await Showing<BookmarkListViewPageViewModel>(phone);
            await PhoneApp.Until(() => bookmarks.Bookmarks?.Count == 2);
            Assert.Equal(new[] { "Pneumonia", "Amoxicillin" }, bookmarks.Bookmarks.Select(b => b.Title));
            // Each bookmark carries the name of the guide it came from.
            Assert.All(bookmarks.Bookmarks, b => Assert.Equal("Adult Antimicrobial Guide", b.SectorName));

            var list = phone.Showing.FindByName<SfListView>("listView");
            // Dragging the second row to the top must rewrite the stored Order values, so the
            // database is polled until the titles sorted by Order are reversed.
            await Device.InvokeOnMainThreadAsync(() => list.DragItem(1, 0));
            await PhoneApp.Until(() => Stored(db => db.Bookmarks.OrderBy(b => b.Order).Select(b => b.Title).ToList()).SequenceEqual(new[] { "Amoxicillin", "Pneumonia" }));

            var pneumonia = bookmarks.Bookmarks.First(b => b.Title == "Pneumonia");
            // Tapping a bookmark opens the content page of the item it was made on.
            await Device.InvokeOnMainThreadAsync(() => list.TapItem(pneumonia));
            Assert.Equal("g1000-pneumonia", (await Showing<ContentWebViewPageViewModel>(phone)).ParentItem.UniqueId);
            await Device.InvokeOnMainThreadAsync(() => phone.Showing.Navigation.PopAsync());
            await Showing<BookmarkListViewPageViewModel>(phone);

            // The swipe shows the delete action; the command then runs for the same item, and the
            // bookmark must leave both the list and the profile attribute.
            await Device.InvokeOnMainThreadAsync(() => list.SwipeItem(pneumonia));
            await Device.InvokeOnMainThreadAsync(() => bookmarks.OnDeleteClickedCommand.Execute(pneumonia));
            await PhoneApp.Until(() => bookmarks.Bookmarks.Count == 1);
            await PhoneApp.Until(() => !SignedInAttributeAsync("custom:Bookmarks").Result.Contains("g1000-pneumonia"));
        }

        [Fact]
        public async Task BookmarkListShowsEveryGuidesBookmarksOrOnlyTheCurrentGuides()
        {
            var phone = await StartWithGuideAsync();
            var amoxicillin = await OpenDrugAsync(phone);
            await Toolbar(phone, "Bookmark");
            await PhoneApp.Until(() => amoxicillin.IsBookmarked);
            // A second guide, 1002, is installed on the same phone and becomes the current one,
            // while the Amoxicillin bookmark belongs to guide 1000.
            await StartWithGuideAsync(phone: phone, shortCode: "NFH", guideId: 1002, packageId: 2002);

            await Menu(phone, "Bookmarks");
            var bookmarks = await Showing<BookmarkListViewPageViewModel>(phone);
            await PhoneApp.Until(() => bookmarks.Bookmarks?.Count == 1);
            // With Switch1 on, the list holds the one bookmark from the other guide; turning it
            // off leaves only the current guide's bookmarks, of which there are none.
            await Device.InvokeOnMainThreadAsync(() => phone.Showing.FindByName<Switch>("Switch1").IsToggled = false);
            await PhoneApp.Until(() => bookmarks.Bookmarks.Count == 0);
        }

        [Fact]
        public async Task NoteWrittenOnAContentPageIsSavedAsHtmlListedReopenedAndKeptInTheProfile()
        {
            var phone = await StartWithGuideAsync(signedIn: true);
            await OpenDrugAsync(phone);
            await Toolbar(phone, "Note");
            await Showing<EditNotePageViewModel>(phone);
            // The two lines typed into the editor are expected to be saved as two HTML paragraphs,
            // as the html constant below shows.
            await Device.InvokeOnMainThreadAsync(() => Find<SfRichTextEditor>(phone).Text = "Check renal function\nfirst");
            await Toolbar(phone, "Save");
            const string html = "<p>Check renal function</p><p>first</p>";
            // The note is keyed by the content item's UniqueId; the test waits for both the local
            // row and the profile attribute to hold the HTML.
            await PhoneApp.Until(() => Stored(db => db.Notes.SingleOrDefault(n => n.UniqueId == "g1000-amox")?.Content) == html);
            await PhoneApp.Until(() => SignedInAttributeAsync("custom:Notes").Result?.Contains(html) == true);

            await Menu(phone, "Notes");
            var notes = await Showing<NoteListViewPageViewModel>(phone);
            await PhoneApp.Until(() => notes.Notes?.Count == 1);
            Assert.Equal(("Amoxicillin", html), (notes.Notes[0].Title, notes.Notes[0].Content));

            await Device.InvokeOnMainThreadAsync(() => phone.Showing.FindByName<SfListView>("listView").TapItem(notes.Notes[0]));
            await Showing<EditNotePageViewModel>(phone);
            // Reopening the note from the list loads the stored HTML back into the editor.
            Assert.Equal(html, Find<SfRichTextEditor>(phone).Text);
        }

        [Fact]
        public async Task FeedbackOnAContentPageRecordsTheFeedbackMetricWithItsText()
        {
            var phone = await StartWithGuideAsync();
            await OpenDrugAsync(phone);
            await Toolbar(phone, "Feedback");
            Assert.Equal("Amoxicillin", (await Showing<FeedbackPageViewModel>(phone)).ParentTitle);
            await Device.InvokeOnMainThreadAsync(() => Find<SfRichTextEditor>(phone).Text = "Dose is missing for children");
            await Toolbar(phone, "Send");

            await Showing<ContentWebViewPageViewModel>(phone);
            // After sending, the app returns to the content page, and the one feedback metric
            // keeps the editor's HTML in Reference3.
            Assert.Equal("<p>Dose is missing for children</p>", Stored(db => db.Metrics.Single(m => m.MetricTypeId == (int)MetricType.Feedback)).Reference3);
        }

        [Fact]
        public async Task MessagesListsReceivedEventMessagesNewestFirstAndClearAllEmptiesIt()
        {
            var phone = await StartWithGuideAsync();
            // An event message is serialized under the "message" key and passed straight to
            // OnMessageReceived, so no push delivery is involved.
            var message = new { Id = 5000, Created = DateTimeOffset.UtcNow, ShortCode = "DEMO", MessageType = "BR", MessageAction = "AD", Summary = "Ward 7 closed", Content = "{}" };
            new MyFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage("m", new Dictionary<string, string> { ["message"] = JsonConvert.SerializeObject(message) }));
            await PhoneApp.Until(() => Stored(db => db.Events.Any(e => e.Id == 5000)));

            await Menu(phone, "Messages");
            var messages = await Showing<MessageListPageViewModel>(phone);
            await PhoneApp.Until(() => messages.Messages != null);
            // The new message must come before "Creatinine clearance", which this test did not
            // send.
            Assert.Equal(new[] { "Ward 7 closed", "Creatinine clearance" }, messages.Messages.Select(m => m.Summary));

            await Toolbar(phone, "Clear All");
            await PhoneApp.Until(() => messages.Messages.Count == 0);
            // Clear All must empty both the list on screen and the Events table.
            Assert.Equal(0, Stored(db => db.Events.Count()));
        }

        [Fact]
        public async Task AboutOpensTheWalkthroughAndContactSendsTheMessageWithTheLogThroughTheMailService()
        {
            var phone = await StartWithGuideAsync();
            await Menu(phone, AppResources.About);
            await Showing<AboutPageViewModel>(phone);
            await TapButton(phone.Showing, AppResources.ViewWalkthrough);
            await Showing<WalkthroughCarouselPageViewModel>(phone);
            await Device.InvokeOnMainThreadAsync(() => phone.Showing.Navigation.PopAsync());
            await Showing<AboutPageViewModel>(phone);

            await TapButton(phone.Showing, AppResources.ContactSupport);
            var contact = await Showing<ContactPageViewModel>(phone);
            // An address without a dotted domain sets EmailAddressHasError, and the full address
            // clears it.
            await Device.InvokeOnMainThreadAsync(() => Find<Entry>(phone).Text = "clinician@example");
            Assert.True(contact.EmailAddressHasError);
            await Device.InvokeOnMainThreadAsync(() => Find<Entry>(phone).Text = "clinician@example.org");
            Assert.False(contact.EmailAddressHasError);
            // A GUID makes the text unique, so Single can pick this test's mail out of the mail
            // directory.
            var text = "Guide will not open " + Guid.NewGuid();
            await Device.InvokeOnMainThreadAsync(() => Find<Editor>(phone).Text = text);
            await TapButton(phone.Showing, AppResources.Send);

            await Showing<AboutPageViewModel>(phone);
            var sent = Newtonsoft.Json.Linq.JObject.Parse(Directory.GetFiles(Amazon.SimpleEmail.AmazonSimpleEmailServiceClient.MailDirectory)
                .Select(File.ReadAllText).Single(m => m.Contains(text)));
            // The body must hold the sender's address and, after it, the activity log; (.|\n)*
            // spans line breaks, which a bare dot does not.
            Assert.Matches("EMAIL: clinician@example.org(.|\\n)*ACTIVITY LOG:", (string)sent["TextBody"]);
            Assert.Contains(Toasts.Shown, t => t.Message == "Message Sent");
        }

        [Fact]
        public async Task SettingsSwitchesTheLanguageAndOpensTheAppSettings()
        {
            var phone = await StartWithGuideAsync();
            // The UI culture is saved here and restored in finally, so a failing step does not
            // leave Spanish in place for later tests.
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            try
            {
                // The test switches to Spanish and back. Each save must rebuild the settings page,
                // so the wait asks for a new view model, and the title must be in the chosen
                // language.
                foreach (var (language, code, title) in new[] { ("Spanish", "es", "Ajustes"), ("English", "en", "Settings") })
                {
                    await Menu(phone, AppResources.Settings);
                    var settings = await Showing<SettingsViewViewModel>(phone);
                    await Device.InvokeOnMainThreadAsync(() => Find<Picker>(phone).SelectedItem = language);
                    await TapButton(phone.Showing, AppResources.Save);
                    await PhoneApp.Until(() => AppResources.Culture?.Name == code && phone.Showing.BindingContext is SettingsViewViewModel vm && vm != settings);
                    Assert.Equal(title, phone.Showing.Title);
                }
            }
            finally
            {
                AppResources.Culture = null;
                System.Globalization.CultureInfo.CurrentUICulture = culture;
            }

            await TapButton(phone.Showing, "App settings");
            // The app settings button must start an activity with the system's application-details
            // settings action.
            Assert.Equal(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.App.Instrumentation.StartedActivities.Last().Action);

            // Android recreates the activity (a configuration change it does not handle itself): the new one opens the app settings, once.
            var started = Android.App.Instrumentation.StartedActivities.Count;
            // The lifecycle calls follow Android's order for a recreation: the old activity is
            // paused, stopped and destroyed, then the new one, built from the old intent, is
            // created, started and resumed.
            var recreated = (CombinedApp.Droid.MainActivity)phone.Instrumentation.NewActivity(typeof(CombinedApp.Droid.MainActivity), phone.Activity.Intent);
            phone.Instrumentation.CallActivityOnPause(phone.Activity);
            phone.Instrumentation.CallActivityOnStop(phone.Activity);
            phone.Instrumentation.CallActivityOnDestroy(phone.Activity);
            phone.Instrumentation.CallActivityOnCreate(recreated, new Bundle());
            phone.Instrumentation.CallActivityOnStart(recreated);
            phone.Instrumentation.CallActivityOnResume(recreated);
            // The recreated activity must come back to the guide's content list before the menu is
            // used again.
            await PhoneApp.Until(() => PhoneApp.Leaf(recreated.ShownPage) is ContentListPage);
            await TapButton(((MasterDetailPage)recreated.ShownPage).Master, AppResources.Settings);
            await PhoneApp.Until(() => PhoneApp.Leaf(recreated.ShownPage).BindingContext is SettingsViewViewModel);
            await TapButton(PhoneApp.Leaf(recreated.ShownPage), "App settings");
            // After recreation, only the single app-settings activity from this tap may start, so
            // the new activity must not open the settings on its own.
            Assert.Equal(new[] { Android.Provider.Settings.ActionApplicationDetailsSettings }, Android.App.Instrumentation.StartedActivities.Skip(started).Select(i => i.Action));
        }

        [Fact]
        public async Task PolicyPagesShowTheTermsFromConstantsAndTheEmbeddedPrivacyPolicy()
        {
            // The test starts without a guide, so the walkthrough shows first and skipping it
            // leads to sign-in.
            var phone = await PhoneApp.StartAsync();
            var walkthrough = await Showing<WalkthroughCarouselPageViewModel>(phone);
            await Device.InvokeOnMainThreadAsync(() => walkthrough.SkipCommand.Execute());
            var signIn = await Showing<SignInPageViewModel>(phone);
            await TapButton(phone.Showing, "Terms and Conditions");
            var terms = await Showing<PolicyWebViewViewModel>(phone);
            // The terms page shows Constants.TsAndCs as HTML content rather than loading a URL.
            Assert.Equal(("Terms and Conditions", Constants.TsAndCs, false), (terms.Title, terms.HtmlContentString, terms.IsUrlView));
            // Continue must lead back to sign-in, whose view model is reused below to open the
            // privacy policy.
            await TapButton(phone.Showing, AppResources.Continue);
            await Showing<SignInPageViewModel>(phone);

            // The privacy policy page is opened as the profile pages open it.
            await Device.InvokeOnMainThreadAsync(() => signIn.NavigateCommand.Execute("PolicyWebView?page=PrivacyPolicy"));
            Assert.Contains("<strong>PRIVACY POLICY</strong>", (await Showing<PolicyWebViewViewModel>(phone)).HtmlContentString);
        }
    }
}
