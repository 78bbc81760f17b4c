using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Android.Content;
using Android.OS;
using CombinedApp.DAL;
using CombinedApp.Droid.Helpers;
using CombinedApp.Droid.Services;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Services;
using CombinedApp.ViewModels;
using CombinedApp.Views;
using CombinedApp.Views.Content;
using CombinedApp.Views.Tools;
using Prism.Ioc;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.RichTextEditor;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace CombinedApp.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Starts the app (optionally signed in as a new user of the sign-in service, through the
        /// phone's sign-in callback), makes the DEMO guide 1000 (package 2000) current through the
        /// app's own update check and opens it as LoadPackage does: the guide's content list shows.
        /// </summary>
        static async Task<PhoneApp> StartWithGuideAsync(bool signedIn = false)
        {
            var phone = await PhoneApp.StartAsync();
            if (signedIn)
            {
                var user = $"tools-{Guid.NewGuid():N}@example.org";
                new CognitoLocalStore().SeedUser(user, "Tools1!", new Dictionary<string, string> { ["email"] = user, ["name"] = "Tools User" });
                using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var login = await client.GetAsync($"{LocalServer.Url}login?client_id={Constants.CognitoClientId}&redirect_uri={Constants.CognitoCallbackUrlEscaped}&username={Uri.EscapeDataString(user)}&password=Tools1!");
                var callback = phone.Instrumentation.NewActivity(typeof(OidcCallbackActivity), new Intent(Intent.ActionView, Android.Net.Uri.Parse(login.Headers.Location.ToString())));
                phone.Instrumentation.CallActivityOnCreate(callback, new Bundle());
                await PhoneApp.Until(() => App.UserProfile.UserGuid != null);
                await phone.SettledAsync();
            }
            var updates = await Resolve<IHttpService>().UpdateCheckWrapper("DEMO", 1000, 0);
            var guides = Resolve<IGuideUpdateService>();
            Assert.True(await guides.ProcessGuideUpdateResponse(updates, false, new List<int> { 1000 }));
            await ((AndroidDownloadTaskManager)Resolve<IDownloadTaskManager>()).WhenIdle();
            await guides.LoadPackage(1000, 2000);
            await PhoneApp.Until(() => phone.Showing is ContentListPage page && page.BindingContext is ContentListPageViewModel { Items: not null });
            return phone;
        }

        static T Resolve<T>() => ContainerLocator.Container.Resolve<T>();

        static IEnumerable<Element> Tree(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Tree));

        /// <summary>Taps the button with this text (in the drawer menu, a page …).</summary>
        static void TapButton(Element root, string text) => ((IButtonController)Tree(root).OfType<Button>().First(b => b.Text == text && b.IsVisible)).SendClicked();

        static void Menu(PhoneApp phone, string text) => TapButton(((MasterDetailPage)phone.Activity.ShownPage).Master, text);

        static void Toolbar(Page page, string text) => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate();

        /// <summary>Taps the row with this title in the page's list and waits for the page it opens.</summary>
        static async Task<TViewModel> OpenAsync<TPage, TViewModel>(PhoneApp phone, string title, string list = "NavItemsCollection") where TPage : Page
        {
            dynamic view = phone.Showing.FindByName<View>(list);
            view.SelectedItem = ((IEnumerable<object>)view.ItemsSource).First(r => ((dynamic)r).Title == title);
            return await phone.WaitForAsync<TPage, TViewModel>();
        }

        static async Task<TViewModel> ToolAsync<TPage, TViewModel>(PhoneApp phone, string text) where TPage : Page
        {
            var tabs = (TabbedPage)((MasterDetailPage)phone.Activity.ShownPage).Detail;
            tabs.CurrentPage = tabs.Children[1];
            TapButton(phone.Showing, text);
            return await phone.WaitForAsync<TPage, TViewModel>();
        }

        static async Task<string> SignedInAttributeAsync(string name) => (await AmazonCognitoHelper.IdentityClientProvider.GetUserAsync(
            new GetUserRequest { AccessToken = await SecureStorage.GetAsync("access_token") })).UserAttributes.FirstOrDefault(a => a.Name == name)?.Value;

        static void Write(PhoneApp phone, string text) => Tree(phone.Showing).OfType<SfRichTextEditor>().Single().Text = text;

        [Fact]
        public async Task DrugListListsTheGuidesDrugsAndATapOpensTheDrugsPage()
        {
            var phone = await StartWithGuideAsync();

            var drugs = await ToolAsync<DrugListPage, DrugListPageViewModel>(phone, Resources.AppResources.DrugList);
            await PhoneApp.Until(() => drugs.DrugItems != null);
            Assert.Equal(new[] { "Amoxicillin" }, drugs.DrugItems.Select(d => d.Title));

            var page = await OpenAsync<ContentWebViewPage, ContentWebViewPageViewModel>(phone, "Amoxicillin");
            Assert.Equal("g1000-amox", page.ParentItem.UniqueId);
        }

        [Fact]
        public async Task CalculatorOpensItsCoreFilePageAfterTheMedicalDevicePin()
        {
            var phone = await StartWithGuideAsync();

            var calculators = await ToolAsync<CalculatorListPage, CalculatorListPageViewModel>(phone, Resources.AppResources.Calculators);
            await PhoneApp.Until(() => calculators.Calculators != null);
            Assert.Equal(new[] { "Creatinine clearance" }, calculators.Calculators.Select(c => c.Title));

            var pin = await OpenAsync<Views.Package.MedicalDevicePinPage, MedicalDevicePinPageViewModel>(phone, "Creatinine clearance", "CalculatorsCollection");
            pin.PinCode = "2468";
            pin.SubmitCommand.Execute();

            var calculator = await phone.WaitForAsync<CalculatorWebViewPage, CalculatorWebViewPageViewModel>();
            var file = Path.Combine(phone.AppData, "calc", "crcl.html");
            Assert.Equal("file://" + file, calculator.HtmlSource.Url);
            Assert.True(File.Exists(file));
        }

        [Fact]
        public async Task BookmarksFromContentPagesAreListedOpenedReorderedDeletedAndKeptInTheProfile()
        {
            var phone = await StartWithGuideAsync(signedIn: true);
            await OpenAsync<ContentListPageWithContent, ContentListPageWithContentViewModel>(phone, "Infections");
            foreach (var title in new[] { "Pneumonia", "UTI" })
            {
                var content = await OpenAsync<ContentWebViewPage, ContentWebViewPageViewModel>(phone, title);
                Toolbar(phone.Showing, "Bookmark");
                await PhoneApp.Until(() => content.IsBookmarked);
                phone.Activity.OnBackPressed();
                await phone.WaitForAsync<ContentListPageWithContent, ContentListPageWithContentViewModel>();
            }
            var uti = await OpenAsync<ContentWebViewPage, ContentWebViewPageViewModel>(phone, "UTI");
            Assert.True(uti.IsBookmarked);
            Toolbar(phone.Showing, "Bookmark");
            await PhoneApp.Until(() => Plugin.Toast.CrossToastPopUp.Shown.Any(t => t.Message == "Bookmark removed"));
            await ToolAsync<DrugListPage, DrugListPageViewModel>(phone, Resources.AppResources.DrugList);
            var amoxicillin = await OpenAsync<ContentWebViewPage, ContentWebViewPageViewModel>(phone, "Amoxicillin");
            Toolbar(phone.Showing, "Bookmark");
            await PhoneApp.Until(() => amoxicillin.IsBookmarked);
            string saved = null;
            await PhoneApp.Until(() => (saved = SignedInAttributeAsync("custom:Bookmarks").Result)?.Contains("g1000-amox") == true);
            Assert.Contains("g1000-pneumonia", saved);
            Assert.DoesNotContain("g1000-uti", saved);

            Menu(phone, "Bookmarks");
            var seen = new List<string>();
            for (int k = 0; k < 60; k++) { seen.Add(phone.Activity.ShownPage.GetType().Name + ":" + phone.Showing.GetType().Name); await Task.Delay(50); }
            Console.WriteLine("SEEN " + string.Join(" ", seen.Distinct()));
            var bookmarks = await phone.WaitForAsync<BookmarkListViewPage, BookmarkListViewPageViewModel>();
            await PhoneApp.Until(() => bookmarks.Bookmarks?.Count == 2);
            Assert.Equal(new[] { "Pneumonia", "Amoxicillin" }, bookmarks.Bookmarks.Select(b => b.Title));
            Assert.All(bookmarks.Bookmarks, b => Assert.Equal("Adult Antimicrobial Guide", b.SectorName));

            var list = phone.Showing.FindByName<SfListView>("listView");
            list.DragItem(1, 0);
            await PhoneApp.Until(() => Resolve<IBookmarkRepository>().GetAll().OrderBy(b => b.Order).First().Title == "Amoxicillin");

            list.TapItem(bookmarks.Bookmarks.First(b => b.Title == "Pneumonia"));
            var opened = await phone.WaitForAsync<ContentWebViewPage, ContentWebViewPageViewModel>();
            Assert.Equal("g1000-pneumonia", opened.ParentItem.UniqueId);
            phone.Activity.OnBackPressed();
            await phone.WaitForAsync<BookmarkListViewPage, BookmarkListViewPageViewModel>();

            list.SwipeItem(bookmarks.Bookmarks[1]);
            bookmarks.OnDeleteClickedCommand.Execute(bookmarks.Bookmarks[1]);
            await PhoneApp.Until(() => bookmarks.Bookmarks.Count == 1);
            Assert.Equal("Amoxicillin", bookmarks.Bookmarks[0].Title);
            await PhoneApp.Until(() => !SignedInAttributeAsync("custom:Bookmarks").Result.Contains("g1000-pneumonia"));
        }

        [Fact]
        public async Task Debug()
        {
            var phone = await StartWithGuideAsync(true);
            await OpenAsync<ContentListPageWithContent, ContentListPageWithContentViewModel>(phone, "Infections");
            var c = await OpenAsync<ContentWebViewPage, ContentWebViewPageViewModel>(phone, "UTI");
            Toolbar(phone.Showing, "Bookmark");
            await PhoneApp.Until(() => c.IsBookmarked);
            phone.Activity.OnBackPressed();
            await phone.WaitForAsync<ContentListPageWithContent, ContentListPageWithContentViewModel>();
            var content = await ToolAsync<DrugListPage, DrugListPageViewModel>(phone, Resources.AppResources.DrugList);
            await OpenAsync<ContentWebViewPage, ContentWebViewPageViewModel>(phone, "Amoxicillin");
            var md = (MasterDetailPage)phone.Activity.ShownPage;
            var b = Tree(md.Master).OfType<Button>().First(b => b.Text == "Bookmarks" && b.IsVisible);
            var vm = (ViewModelBase)md.BindingContext;
            var ns = (Prism.Navigation.INavigationService)vm.GetType().GetProperty("NavigationService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vm);
            var r = await ns.NavigateAsync("NavigationPage/BookmarkListViewPage");
            throw new Exception(b.IsEnabled + " " + b.Command + " " + b.CommandParameter + " " + vm.IsBusy + " " + r.Success + " " + r.Exception + phone.Showing);
        }
    }
}
