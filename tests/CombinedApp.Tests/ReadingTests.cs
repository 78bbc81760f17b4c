/*
 * End-to-end tests of reading a guide. Each test resets the app's static search and redirect
 * caches, starts the phone, downloads the DEMO guide through the app's own update and download
 * services and opens it. It then acts as the user on whatever page is shown: tapping rows, typing
 * in the search bar, following web view links and submitting PINs. Outcomes are read from view
 * models, built HTML, files on disk, the platform fakes for email, browser, launcher, share,
 * toasts and dialogs, and metric counts in the repository. Every UI change runs on the main
 * thread, and anything finished in the background is awaited by polling.
 */
using CombinedApp.DAL;
using CombinedApp.Droid.Services;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Models;
using CombinedApp.Resources;
using CombinedApp.Services;
using CombinedApp.ViewModels;
using CombinedApp.Views.Content;
using CombinedApp.Views.Package;
using CombinedApp.Views.Tools;
using Plugin.Toast;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace CombinedApp.Tests
{
    public class ReadingTests
    {
        /// <summary>Starts the app, downloads the DEMO guides through the app's services as the guide list does
        /// and opens guide 1000 (package 2000) as LoadPackage does.</summary>
        static async Task<(PhoneApp Phone, ContentListPageViewModel List)> OpenGuideAsync()
        {
            // Both caches are static and outlive a single test, so they are cleared before the
            // phone starts.
            App.SearchList = null; // a new process has no recent searches or partner links yet
            App.RedirectCache.Clear();
            var phone = await PhoneApp.StartAsync();
            var container = ContainerLocator.Container;
            var guides = container.Resolve<IGuideUpdateService>();
            // The update check response is passed straight to the update service, limited to guide
            // 1000, as the guide list would do.
            await guides.ProcessGuideUpdateResponse(await container.Resolve<IHttpService>().UpdateCheckWrapper("DEMO", 1000, 0), false, new List<int> { 1000 });
            // Waits until the download manager has no queued work, so files such as guide images
            // exist before the guide opens.
            await ((AndroidDownloadTaskManager)container.Resolve<IDownloadTaskManager>()).WhenIdle();
            // LoadPackage navigates, so it runs on the main thread.
            await Device.InvokeOnMainThreadAsync(() => guides.LoadPackage(1000, 2000));
            var list = await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            await PhoneApp.Until(() => list.Items != null);
            return (phone, list);
        }

        /// <summary>The user taps a row of a content list (the list's SelectedItem, as the view binds it).</summary>
        static Task Tap(PhoneApp phone, string title) => Device.InvokeOnMainThreadAsync(() =>
        {
            // The row is found by title in the shown page's view model; First throws if the title
            // is absent, which fails the test.
            var row = ((ContentListPageViewModel)phone.Showing.BindingContext).Items.First(i => i.Title == title);
            // Content pages use either a ListView or a CollectionView under the same name; setting
            // SelectedItem triggers the page's row handling as a tap would.
            if (phone.Showing.FindByName("NavItemsCollection") is ListView list) list.SelectedItem = row;
            else phone.Showing.FindByName<CollectionView>("NavItemsCollection").SelectedItem = row;
        });

        /// <summary>The user types into the page's search bar.</summary>
        static Task Type(PhoneApp phone, string text) => Device.InvokeOnMainThreadAsync(() => ToolsTests.Tree(phone.Showing).OfType<SearchBar>().First().Text = text);

        /// <summary>The user follows a link in the page's web view; returns whether the web view was told not to load it.</summary>
        static Task<bool> Follow(PhoneApp phone, string url) => Device.InvokeOnMainThreadAsync(() =>
        {
            // Builds the navigating event the web view raises for a link; the page's handler sets
            // Cancel when it handles the link itself.
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)ToolsTests.Tree(phone.Showing).OfType<WebView>().First()).SendNavigating(args);
            return args.Cancel;
        });

        /// <summary>Taps the first result once the list has built its rows.</summary>
        static async Task TapFirstResultAsync(PhoneApp phone)
        {
            // Search results are grouped, so rows are addressed as group then index;
            // TemplatedItems is read on the main thread because it is UI state.
            var list = phone.Showing.FindByName<ListView>("SearchListView");
            var rows = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            await PhoneApp.Until(() => Device.InvokeOnMainThreadAsync(() => rows.Count > 0 && rows.GetGroup(0).Count > 0).Result);
            // Taps row 0 of group 0, the top-ranked result in the current organisation's group.
            await Device.InvokeOnMainThreadAsync(() => list.NotifyRowTapped(0, 0, null));
        }

        /// <summary>
        /// Null until a search has produced grouped results.
        /// </summary>
        static List<PackageRowList> Results(PhoneApp phone) => phone.Showing.FindByName<ListView>("SearchListView").ItemsSource as List<PackageRowList>;

        static async Task<ContentWebViewPageViewModel> ContentAsync(PhoneApp phone, string uniqueId)
        {
            // Waits for both the expected row and built HTML, since callers read HtmlSource
            // straight away.
            await PhoneApp.Until(() => phone.Showing.BindingContext is ContentWebViewPageViewModel vm && vm.ParentItem?.UniqueId == uniqueId && vm.HtmlSource != null);
            return (ContentWebViewPageViewModel)phone.Showing.BindingContext;
        }

        /// <summary>From the guide's list: Infections (an intro page), then one of its rows.</summary>
        static async Task<ContentWebViewPageViewModel> OpenInfectionAsync(PhoneApp phone, string title, string uniqueId)
        {
            await Tap(phone, "Infections");
            await phone.WaitForAsync<ContentListPageWithContent, ContentListPageWithContentViewModel>();
            await Tap(phone, title);
            return await ContentAsync(phone, uniqueId);
        }

        /// <summary>Gets Northfield's guide (1002) through the app's update check, as the search tests need it beside the open one.</summary>
        static async Task DownloadNorthfieldGuideAsync()
        {
            var container = ContainerLocator.Container;
            // Guide 1002 belongs to another organisation, so its results land in the second search
            // group.
            await container.Resolve<IGuideUpdateService>().ProcessGuideUpdateResponse(await container.Resolve<IHttpService>().UpdateCheckWrapper("NFH", 1002, 0), false, new List<int> { 1002 });
        }

        /// <summary>The user types a PIN on the medical device PIN page and submits it.</summary>
        static async Task SubmitPinAsync(MedicalDevicePinPageViewModel pin, string code)
        {
            await Device.InvokeOnMainThreadAsync(() => pin.PinCode = code);
            await Device.InvokeOnMainThreadAsync(() => pin.SubmitCommand.Execute());
        }

        /// <summary>
        /// A new scope per call reads the metrics currently stored, counting those of one type.
        /// </summary>
        static int MetricCount(MetricType type)
        {
            using var scope = ContainerLocator.Container.CreateScope();
            return scope.Resolve<IMetricRepository>().FindAll(m => m.MetricTypeId == (int)type).Count;
        }

        [Fact]
        public async Task BrowsingListsLevelsIntroAndContentWithLocalImagesAndRewrittenLinks()
        {
            var (phone, list) = await OpenGuideAsync();

            // The single root is skipped: its children are listed under its title.
            Assert.Equal("Adult Antimicrobial Guide", list.Title);
            // Only the root's children appear, not the root itself.
            Assert.Equal(new[] { "Infections", "Infusion pump settings" }, list.Items.Select(i => i.Title));

            await Tap(phone, "Infections");
            var intro = await phone.WaitForAsync<ContentListPageWithContent, ContentListPageWithContentViewModel>();
            // The rows are listed before the intro's HTML is built.
            await PhoneApp.Until(() => intro.Items != null && intro.HtmlSource != null);
            // The intro's HTML and its rows come from the same row, and both are shown on one
            // page.
            Assert.Contains("Choose an infection.", intro.HtmlSource.Html);
            // The base URL is the app data directory so relative UserImages paths in the HTML
            // resolve to downloaded files.
            Assert.Equal($"file://{FileSystem.AppDataDirectory}/", intro.HtmlSource.BaseUrl);
            Assert.Equal(new[] { "Pneumonia", "UTI" }, intro.Items.Select(i => i.Title));
            // A downward scroll of 30 hides the search bar.
            await Device.InvokeOnMainThreadAsync(() => ToolsTests.Tree(phone.Showing).OfType<CollectionView>().First().SendScrolled(new ItemsViewScrolledEventArgs { VerticalDelta = 30 }));
            Assert.False(intro.IsSearchBarVisible);

            await Tap(phone, "Pneumonia");
            var html = (await ContentAsync(phone, "g1000-pneumonia")).HtmlSource;
            Assert.Equal($"file://{FileSystem.AppDataDirectory}/", html.BaseUrl);
            Assert.Matches("Assess severity.*Give amoxicillin 500 mg", html.Html);
            // Images are rewritten by script to load from the guide's UserImages folder, and the
            // image file itself must exist there.
            Assert.Contains("'UserImages/DEMO' + '/'+$(this).attr('data-appsrc')", html.Html);
            Assert.True(File.Exists(Path.Combine(FileSystem.AppDataDirectory, "UserImages", "DEMO", "chart.png")));
            Assert.Contains("'gl://'+$(this).attr('data-objid')", html.Html);
            Assert.Contains("'dl://'+$(this).attr('data-drug-href')", html.Html);
            // Opening a content row records one RenderPage metric.
            await PhoneApp.Until(() => MetricCount(MetricType.RenderPage) == 1);
        }

        [Fact]
        public async Task LinksOpenRowsDrugsMailBrowserAndDocumentsAndUnknownOnesToast()
        {
            var (phone, _) = await OpenGuideAsync();
            await OpenInfectionAsync(phone, "Pneumonia", "g1000-pneumonia");

            // A true result means the page cancelled the web view's own load and opened the linked
            // row instead.
            Assert.True(await Follow(phone, "gl://g1000-uti.html"));
            await ContentAsync(phone, "g1000-uti");
            Assert.True(await Follow(phone, "dl://g1000-amox.html"));
            await ContentAsync(phone, "g1000-amox");
            await PhoneApp.Until(() => MetricCount(MetricType.RenderPageDrug) == 1);

            // mailto links are split into recipient, subject and body for the email composer.
            await Follow(phone, "mailto:pharmacy@example.org?subject=Amoxicillin&body=Stock");
            var mail = Email.Composed.Last();
            Assert.Equal(("pharmacy@example.org", "Amoxicillin", "Stock"), (mail.To.Single(), mail.Subject, mail.Body));
            // Web links open in the browser; PDF links go through the launcher wrapped in an
            // embedded document viewer URL.
            Assert.True(await Follow(phone, "https://www.example.org/cap"));
            Assert.Equal(new Uri("https://www.example.org/cap"), Browser.Opened.Last());
            await Follow(phone, "https://www.example.org/cap.pdf");
            Assert.EndsWith("gview?embedded=true&url=https://www.example.org/cap.pdf", Launcher.Opened.Last().OriginalString);
            // An unknown row id and an unsupported scheme each show a toast, and the amox page
            // stays shown.
            Assert.True(await Follow(phone, "gl://no-such-row.html"));
            await PhoneApp.Until(() => CrossToastPopUp.Shown.LastOrDefault().Message == "Content Unavailable, please notify guide author.");
            Assert.True(await Follow(phone, "tel:0123"));
            await PhoneApp.Until(() => CrossToastPopUp.Shown.LastOrDefault().Message == "Link cannot be opened");
            Assert.Equal("g1000-amox", ((ContentWebViewPageViewModel)phone.Showing.BindingContext).ParentItem.UniqueId);
        }

        [Fact]
        public async Task LinkIntoALockedSecureGuideComesBackFromItsPinToTheLinkedRow()
        {
            var (phone, _) = await OpenGuideAsync();
            await OpenInfectionAsync(phone, "UTI", "g1000-uti");

            // Guide 1001 is locked, so the link first shows its PIN page; after a correct PIN the
            // app continues to the linked row rather than the guide's start.
            await Follow(phone, "gl://g1001-preop.html");
            var pin = await phone.WaitForAsync<SecureGuidePage, SecureGuidePageViewModel>();
            await Device.InvokeOnMainThreadAsync(() => pin.PinCode = "1234");
            await Device.InvokeOnMainThreadAsync(() => pin.SubmitCommand.Execute());

            var content = await ContentAsync(phone, "g1001-preop");
            Assert.Contains("Cefuroxime 1.5 g IV", content.HtmlSource.Html);
        }

        [Fact]
        public async Task SearchRanksSplitsByOrganisationOpensWithTheTermAndKeepsRecentSearches()
        {
            var (phone, list) = await OpenGuideAsync();
            await DownloadNorthfieldGuideAsync();

            // "uti" is the UTI row's title but only in the content of Pneumonia: the title match ranks first.
            await Type(phone, "uti");
            await PhoneApp.Until(() => Results(phone) != null);
            // Results are grouped as the current organisation first and all others second; the
            // other group is empty here because guide 1002 has no match for this term.
            Assert.Equal(new[] { "Demo Trust", "Other Organisations" }, Results(phone).Select(g => g.Heading));
            Assert.Equal(new[] { "g1000-uti", "g1000-pneumonia" }, Results(phone)[0].Select(r => r.UniqueId));
            Assert.Empty(Results(phone)[1]);
            await Type(phone, "fever");
            await PhoneApp.Until(() => Results(phone)[1].Any());
            // The term matches only the other guide, so the current organisation's group empties.
            Assert.Equal(("g1002-fever", 0), (Results(phone)[1].Single().UniqueId, Results(phone)[0].Count));
            // Two searches typed, two Search metrics.
            await PhoneApp.Until(() => MetricCount(MetricType.Search) == 2);

            await Type(phone, "uti");
            await PhoneApp.Until(() => Results(phone)[0].Any());
            await TapFirstResultAsync(phone);
            var content = await ContentAsync(phone, "g1000-uti");
            // The search term is written into the content HTML as searchTerm.
            Assert.Contains("var searchTerm =\"uti\";", content.HtmlSource.Html);

            // Opening a result adds a Recent Searches entry titled with the typed term and the row
            // title.
            await PhoneApp.Until(() => App.SearchList?.FirstOrDefault()?.Any() == true);
            Assert.Equal("Recent Searches", App.SearchList[0].Heading);
            Assert.Equal("uti, UTI", App.SearchList[0].Single().Title);
            phone.Instrumentation.RunOnMainSync(phone.Activity.OnBackPressed);
            await Type(phone, "");
            // With empty text, focusing the search bar shows App.SearchList itself as the results
            // source.
            await Device.InvokeOnMainThreadAsync(() => list.SearchFocusedCommand.Execute());
            Assert.Same(App.SearchList, Results(phone));
        }

        [Fact]
        public async Task SearchFromAContentPageOpensTheResultBeforeAnyRecentSearchExists()
        {
            var (phone, _) = await OpenGuideAsync();
            await OpenInfectionAsync(phone, "Pneumonia", "g1000-pneumonia");

            await Type(phone, "uti");
            await PhoneApp.Until(() => Results(phone) != null);
            await TapFirstResultAsync(phone);

            var content = await ContentAsync(phone, "g1000-uti");
            Assert.Contains("var searchTerm =\"uti\";", content.HtmlSource.Html);
            await PhoneApp.Until(() => MetricCount(MetricType.SelectSearchResult) == 1);
        }

        [Fact]
        public async Task MissingImageIsOfferedDownloadedFromTheServerAndRenderedFromUserImages()
        {
            var (phone, _) = await OpenGuideAsync();
            var chart = Path.Combine(FileSystem.AppDataDirectory, "UserImages", "DEMO", "chart.png");
            // Deleting the image makes the content page find it missing; the queued true answers
            // the prompt offering the download.
            File.Delete(chart);
            PlatformDialogs.AlertAnswers.Enqueue(true);

            var page = await OpenInfectionAsync(phone, "Pneumonia", "g1000-pneumonia");
            // The image must be re-downloaded with content and the page no longer busy before the
            // HTML is checked.
            await PhoneApp.Until(() => PlatformDialogs.Alerts.LastOrDefault()?.Title == "Missing images found" && File.Exists(chart) && new FileInfo(chart).Length > 0 && !page.IsBusy);
            Assert.Contains("UserImages/DEMO", page.HtmlSource.Html);
        }

        [Fact]
        public async Task AMissingImageQueuedOfflineIsFetchedOnceThePhoneIsOnlineAgain()
        {
            var (phone, _) = await OpenGuideAsync();
            var chart = Path.Combine(FileSystem.AppDataDirectory, "UserImages", "DEMO", "chart.png");
            File.Delete(chart);
            // Offline, the missing images alert is shown but nothing is fetched; the one-second
            // delay gives a download time to appear before checking.
            Environment.SetEnvironmentVariable("COMBINEDAPP_NETWORK", "None");
            try
            {
                await OpenInfectionAsync(phone, "Pneumonia", "g1000-pneumonia");
                await PhoneApp.Until(() => PlatformDialogs.Alerts.LastOrDefault()?.Message == AppResources.MissingImagesMessage);
                await Task.Delay(1000);
                Assert.False(File.Exists(chart));
            }
            finally
            {
                Environment.SetEnvironmentVariable("COMBINEDAPP_NETWORK", null);
            }
            // Once the variable is cleared the queued image is fetched with no further user
            // action.
            await PhoneApp.Until(() => File.Exists(chart));
        }

        [Fact]
        public async Task MedicalDeviceRowAsksForThePinRefusesAWrongOneAndKeepsTheRightOne()
        {
            var (phone, _) = await OpenGuideAsync();
            await Tap(phone, "Infusion pump settings");
            var pin = await phone.WaitForAsync<MedicalDevicePinPage, MedicalDevicePinPageViewModel>();

            // A wrong PIN shows an alert and leaves the PIN page shown.
            await SubmitPinAsync(pin, "1111");
            await PhoneApp.Until(() => PlatformDialogs.Alerts.LastOrDefault()?.Title == "Incorrect Pin");
            Assert.IsType<MedicalDevicePinPage>(phone.Showing);

            await SubmitPinAsync(pin, "2468");
            Assert.Contains("Vancomycin: 10 ml/h.", (await ContentAsync(phone, "g1000-pump")).HtmlSource.Html);
            // A correct PIN is stored in the profile against the guide's short code.
            Assert.Equal("DEMO", App.UserProfile.MedicalDevicePins.Single().ShortCode);

            // Kept: the link in the Infections intro opens the device page without asking again.
            phone.Instrumentation.RunOnMainSync(phone.Activity.OnBackPressed);
            await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            await Tap(phone, "Infections");
            await phone.WaitForAsync<ContentListPageWithContent, ContentListPageWithContentViewModel>();
            Assert.True(await Follow(phone, "gl://g1000-pump.html"));
            await ContentAsync(phone, "g1000-pump");
        }

        [Fact]
        public async Task DeviceRowOfAnotherOrganisationTakesThatOrganisationsPinAndKeepsTheOthers()
        {
            var (phone, _) = await OpenGuideAsync();
            await DownloadNorthfieldGuideAsync();
            await Tap(phone, "Infusion pump settings");
            var pin = await phone.WaitForAsync<MedicalDevicePinPage, MedicalDevicePinPageViewModel>();
            // The DEMO PIN is entered first, so the later NFH PIN must be stored alongside it.
            await SubmitPinAsync(pin, "2468");
            await ContentAsync(phone, "g1000-pump");
            phone.Instrumentation.RunOnMainSync(phone.Activity.OnBackPressed);
            await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();

            // Northfield's guide, found by a search, lists its own device row.
            await Type(phone, "paediatric");
            await PhoneApp.Until(() => Results(phone)?[1].Any() == true);
            var results = phone.Showing.FindByName<ListView>("SearchListView");
            // Group 1 holds other organisations' results; its first row opens the second guide's
            // list.
            await PhoneApp.Until(() => Device.InvokeOnMainThreadAsync(() => ((ITemplatedItemsList<Cell>)results.TemplatedItems).GetGroup(1).Count > 0).Result);
            await Device.InvokeOnMainThreadAsync(() => results.NotifyRowTapped(1, 0, null));
            await PhoneApp.Until(() => phone.Showing.BindingContext is ContentListPageViewModel vm && vm.Items?.Any(i => i.Title == "Syringe driver settings") == true);
            await Tap(phone, "Syringe driver settings");
            pin = await phone.WaitForAsync<MedicalDevicePinPage, MedicalDevicePinPageViewModel>();

            var alerts = PlatformDialogs.Alerts.Count;
            await SubmitPinAsync(pin, "1111");
            // Skip ignores alerts from earlier steps so only a new Incorrect Pin alert counts.
            await PhoneApp.Until(() => PlatformDialogs.Alerts.Skip(alerts).Any(a => a.Title == "Incorrect Pin"));
            await SubmitPinAsync(pin, "1357");
            Assert.Contains("Morphine: 1 ml/h.", (await ContentAsync(phone, "g1002-pump")).HtmlSource.Html);
            // Both organisations' PINs are kept; ordering makes the check independent of storage
            // order.
            Assert.Equal(new[] { "DEMO", "NFH" }, App.UserProfile.MedicalDevicePins.Select(p => p.ShortCode).OrderBy(c => c));
        }

        [Fact]
        public async Task ListingAndDeviceRowsOpenAgainAfterComingBack()
        {
            var (phone, _) = await OpenGuideAsync();
            // Each row is tapped twice to show it opens again after coming back.
            foreach (var (row, page) in new[] { ("Infections", typeof(ContentListPageWithContent)), ("Infections", typeof(ContentListPageWithContent)),
                ("Infusion pump settings", typeof(MedicalDevicePinPage)), ("Infusion pump settings", typeof(MedicalDevicePinPage)) })
            {
                await Tap(phone, row);
                await PhoneApp.Until(() => phone.Showing.GetType() == page);
                phone.Instrumentation.RunOnMainSync(phone.Activity.OnBackPressed);
                await PhoneApp.Until(() => phone.Showing.GetType() == typeof(ContentListPage));
            }
        }

        [Fact]
        public async Task ShareAndLikeFromTheToolbarRecordTheirMetrics()
        {
            var (phone, _) = await OpenGuideAsync();
            await OpenInfectionAsync(phone, "UTI", "g1000-uti");

            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)phone.Showing.ToolbarItems.Single(t => t.Text == "Share")).Activate());
            // The share link is the viewer URL with the guide id and a content anchor for the row.
            Assert.Equal($"{Constants.EnvironmentViewerUrl}1000#content,g1000-uti", Share.Requests.Last().Uri);
            await Device.InvokeOnMainThreadAsync(() => ((IMenuItemController)phone.Showing.ToolbarItems.Single(t => t.Text == "Like")).Activate());
            await PhoneApp.Until(() => CrossToastPopUp.Shown.LastOrDefault().Message == "Liked");
            // Each toolbar action records one metric of its own type.
            await PhoneApp.Until(() => (MetricCount(MetricType.ShareGuidance), MetricCount(MetricType.LikeGuidance)) == (1, 1));
        }

        [Fact]
        public async Task PartnerBannerShowsTheServersLinkAndOpensIt()
        {
            // Registering the scheme makes the app treat the partner app as installed; the finally
            // removes it because the list is static and would leak into other tests.
            Android.Content.PM.PackageManager.InstalledSchemes.Add("eolas-app");
            try
            {
                var (_, list) = await OpenGuideAsync();
                // The banner needs both the server's link and the installed partner app.
                await PhoneApp.Until(() => list.IsRedirectBannerVisible && list.BravivexInstalled);
                await Device.InvokeOnMainThreadAsync(() => list.RedirectCommand.Execute());
                await PhoneApp.Until(() => Browser.Opened.LastOrDefault()?.OriginalString == "https://partner.example/open/DEMO");
            }
            finally
            {
                Android.Content.PM.PackageManager.InstalledSchemes.Remove("eolas-app");
            }
        }

        [Fact]
        public async Task ToolsTabOpensTheDrugListAndTheCalculators()
        {
            var (phone, _) = await OpenGuideAsync();
            // The content list sits in a NavigationPage inside a TabbedPage; the second tab is
            // Tools.
            var tabs = (TabbedPage)((NavigationPage)phone.Showing.Parent).Parent;
            await Device.InvokeOnMainThreadAsync(() => tabs.CurrentPage = tabs.Children[1]);
            await phone.WaitForAsync<ToolsPage, ToolsPageViewModel>();
            var buttons = ToolsTests.Tree(phone.Showing).OfType<Button>().ToList();
            Assert.All(buttons, b => Assert.True(b.IsVisible));

            // The first button opens the drug list and the second the calculators; the guide has
            // exactly one of each.
            await Device.InvokeOnMainThreadAsync(() => ((IButtonController)buttons[0]).SendClicked());
            var drugs = await phone.WaitForAsync<DrugListPage, DrugListPageViewModel>();
            await PhoneApp.Until(() => drugs.DrugItems != null);
            Assert.Equal("Amoxicillin", drugs.DrugItems.Single().Title);
            phone.Instrumentation.RunOnMainSync(phone.Activity.OnBackPressed);
            await phone.WaitForAsync<ToolsPage, ToolsPageViewModel>();
            await Device.InvokeOnMainThreadAsync(() => ((IButtonController)buttons[1]).SendClicked());
            var calculators = await phone.WaitForAsync<CalculatorListPage, CalculatorListPageViewModel>();
            await PhoneApp.Until(() => calculators.Calculators?.Any() == true);
            Assert.Equal("crcl", calculators.Calculators.Single().Key);
        }
    }
}
