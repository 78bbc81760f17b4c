/*
 * Drives the app end to end on the PhoneApp harness against the local server. It covers the
 * organisation's guide list, downloading guides, the My guides list (reorder, delete, open),
 * secure guide PINs, guide disclaimers and the path taken when an organisation has no guides.
 * StartInOrganisationAsync seeds Preferences so the app starts on the guide list, and
 * DownloadDemoGuidesAsync builds on it to download both Demo guides and wait for My guides. Each
 * test then runs view-model commands and list gestures on the main thread. It checks the outcome
 * in the profile persisted in Preferences, in the DataContext database or in the recorded alerts
 * and toasts.
 */
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Droid.Services;
using CombinedApp.Interfaces;
using CombinedApp.ViewModels;
using CombinedApp.Views.Content;
using CombinedApp.Views.MO;
using CombinedApp.Views.Package;
using CombinedApp.Views.Register;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace CombinedApp.Tests
{
    public class GuideTests
    {
        /// <summary>
        /// Starts the app as it restarts after the user chose the organisation with this site
        /// (SelectMoPage saves the profile's CurrentMO, the onboarding its stage and page): the
        /// organisation's guide list opens. A pin is one the profile remembers for the secure guide 1001.
        /// </summary>
        static async Task<PhoneApp> StartInOrganisationAsync(string masterKey, string pin = null)
        {
            // The seeded CurrentMO is the server's own SelectedSite object for this master key, so
            // it carries every field the server returns for that site.
            var site = JObject.Parse(await LocalServer.GetAsync("api/App/GetGuidesBySiteMasterKey?masterkey=" + masterKey))["SelectedSite"];
            // The flag is static on App and so outlives a single test run in the same process. It
            // is cleared so the no-guides alert can be raised again, which the
            // organisation-without-guides test asserts on.
            App.HasNoGuidesAlertBeenDisplayed = false;
            var phone = await PhoneApp.StartAsync(prepare: _ =>
            {
                // JSON object keys are strings, so the PIN goes under "1001"; the profile's
                // SecureGuidePins is later indexed by the number 1001. With no PIN an empty object
                // is stored rather than leaving the key out.
                Preferences.Set("UserProfile", new JObject { ["CurrentMO"] = site, ["CurrentMoMasterKey"] = masterKey,
                    ["SecureGuidePins"] = pin == null ? new JObject() : new JObject { ["1001"] = pin } }.ToString());
                // Stage 2 with page 2 resumes on the guide list; StartOnSelectMoAsync in
                // OnboardingTests uses stage 2 with page 1 to land on the organisation screen
                // instead.
                Preferences.Set("currentStage", 2);
                Preferences.Set("currentPage", 2);
            });
            return phone;
        }

        /// <summary>Downloads all of Demo Hospital's guides (1000 and the secure 1001) from its guide list.</summary>
        static async Task<(PhoneApp Phone, SelectPackagePageViewModel MyGuides)> DownloadDemoGuidesAsync(string pin = null)
        {
            var phone = await StartInOrganisationAsync("MK-DEMO", pin);
            var list = await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            // Both Demo guides (1000 and 1001) must be listed before "all" is run, or the download
            // would cover only what had loaded so far.
            await PhoneApp.Until(() => list.Guides?.Count == 2);
            await Device.InvokeOnMainThreadAsync(() => list.DownloadCommand.Execute("all"));
            // The longer wait allows for fetching and unpacking both guides before My guides
            // appears.
            var myGuides = await phone.WaitForAsync<SelectPackagePage, SelectPackagePageViewModel>(60);
            // Packages stays null until the page has loaded its guides, so reading it earlier
            // would throw.
            await PhoneApp.Until(() => myGuides.Packages != null);
            return (phone, myGuides);
        }

        /// <summary>
        /// The guide list, My guides and the other-organisations page each expose their list under
        /// this same name.
        /// </summary>
        static SfListView ListOf(Page page) => page.FindByName<SfListView>("listView");

        /// <summary>
        /// Reads the profile as persisted rather than App.UserProfile in memory, so assertions see
        /// what a restart would see.
        /// </summary>
        static UserProfile SavedProfile => JsonConvert.DeserializeObject<UserProfile>(Preferences.Get("UserProfile", ""));

        [Fact]
        public async Task DownloadingAllGuidesStoresEachAndUnpacksTheirFilesIntoAppData()
        {
            var (phone, myGuides) = await DownloadDemoGuidesAsync();

            // Sorted because only the set of guides is checked here, not the order in which My
            // guides lists them.
            Assert.Equal(new[] { 1000, 1001 }, myGuides.Packages.Select(p => p.GuideId).OrderBy(i => i));
            // Files keep arriving from the background download manager after the packages appear.
            // WhenIdle, on the Android implementation, waits until it has nothing queued before
            // any file is checked.
            await ((AndroidDownloadTaskManager)ContainerLocator.Container.Resolve<IDownloadTaskManager>()).WhenIdle();
            // Organisation images land under UserImages/<shortcode>, here DEMO; core files land
            // under global, calc and img.
            foreach (var file in new[] { "UserImages/DEMO/chart.png", "UserImages/DEMO/extra.png", "global/guide.css", "calc/crcl.html", "img/no_image.png" })
                Assert.True(File.Exists(Path.Combine(phone.AppData, file)), file);
            Assert.True(Preferences.Get("coreFiles", false));
            using var db = new DataContext();
            // After a download of "all", every stored package is expected to be both downloaded
            // and active.
            Assert.True(db.Packages.All(p => p.IsDownloaded && p.IsActive));
            Assert.Equal(9, db.PackageRows.Count());
            Assert.Contains(db.Calculators, c => c.Key == "crcl");
            // Zips, then single files from the events of the second guide (core and organisation).
            Assert.All(db.FileDownloads, d => Assert.True(d.IsComplete && !d.IsFailed, d.SourceUrl));
            // Core files are recorded under the shortcode "_", while the organisation's own files
            // carry its shortcode, as the next assertion shows with DEMO.
            Assert.Contains(db.FileDownloads, d => d.Shortcode == "_" && d.SourceUrl.EndsWith("corefiles/global/guide.css"));
            Assert.Contains(db.FileDownloads, d => d.Shortcode == "DEMO" && d.SourceUrl.EndsWith("userimages/extra.png"));
        }

        [Fact]
        public async Task MyGuidesReordersRemovesAndOpensAGuideOnItsRootRows()
        {
            var (phone, myGuides) = await DownloadDemoGuidesAsync();
            // The My guides page is captured now because later navigation changes what Showing
            // returns.
            var page = phone.Showing;
            var first = myGuides.Packages[0];

            // Dragging row 0 onto row 1 moves the first guide down one place. Assert.Same checks
            // that the same instance moved, not a rebuilt copy.
            await Device.InvokeOnMainThreadAsync(() => ListOf(page).DragItem(0, 1));
            Assert.Same(first, myGuides.Packages[1]);

            var secure = myGuides.Packages.Single(p => p.GuideId == 1001);
            await Device.InvokeOnMainThreadAsync(() => myGuides.OnDeleteClickedCommand.Execute(secure));
            await PhoneApp.Until(() => !myGuides.Packages.Contains(secure));
            // Indexing DownloadedGuideIds would throw for a missing key, so this also shows that
            // removal keeps 1001 in the map and sets it to false.
            Assert.False(SavedProfile.DownloadedGuideIds[1001]);

            // Only guide 1000 is left after the delete; Single fails if the removal had not taken
            // effect.
            await Device.InvokeOnMainThreadAsync(() => ListOf(page).TapItem(myGuides.Packages.Single()));
            var content = await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            await PhoneApp.Until(() => content.Items != null);
            // The content list opens on the guide's root rows, in the order the guide gives them.
            Assert.Equal(new[] { "Infections", "Infusion pump settings" }, content.Items.Select(r => r.Title));
            var profile = SavedProfile;
            // Opening guide 1000 records its package 2000, the shortcode DEMO and the site's
            // master key together in the saved profile.
            Assert.Equal((1000, 2000, "DEMO", "MK-DEMO"), (profile.CurrentGuideId, profile.CurrentPackageId, profile.CurrentShortCode, profile.CurrentGuideSiteMasterKey));

            // The menu's "Add guides" lists the organisation's guides again: the removed one is
            // still downloaded, no longer active.
            await Device.InvokeOnMainThreadAsync(() => ((MainMasterDetailPageViewModel)phone.Activity.ShownPage.BindingContext).AddGuidesCommand.Execute());
            var list = await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            await PhoneApp.Until(() => list.Guides != null);
            // Each tuple is (guide id, downloaded, active): the removed 1001 keeps its download
            // but is no longer active.
            Assert.Equal(new[] { (1000, true, true), (1001, true, false) },
                list.Guides.OrderBy(g => g.GuideId).Select(g => (g.GuideId, g.IsDownloaded, g.IsActive)));
        }

        [Fact]
        public async Task GuideRowsReadTheGuideNamesAndASwipedMyGuidesRowDeletesItsGuide()
        {
            var (phone, myGuides) = await DownloadDemoGuidesAsync();
            var secure = myGuides.Packages.Single(p => p.GuideId == 1001);
            // Both views are built in one main-thread call, since creating item and swipe views
            // touches the UI.
            var (row, swipe) = await Device.InvokeOnMainThreadAsync(() => (ListOf(phone.Showing).ItemView(secure), ListOf(phone.Showing).SwipeItem(secure)));
            // Tree(row) yields the row's elements; the secure guide's row must show its name among
            // its labels.
            Assert.Contains("Theatres Guide", ToolsTests.Tree(row).OfType<Label>().Select(l => l.Text));

            // The swipe view is expected to hold exactly one view with a gesture recognizer, the
            // delete button; Single fails on none or several.
            var delete = ToolsTests.Tree(swipe).OfType<View>().Single(v => v.GestureRecognizers.Any());
            // SendTapped raises the tap as the platform would, so the delete runs through the
            // row's own gesture wiring.
            await Device.InvokeOnMainThreadAsync(() => ((TapGestureRecognizer)delete.GestureRecognizers[0]).SendTapped(delete));
            await PhoneApp.Until(() => !myGuides.Packages.Contains(secure));

            // The menu's "Add guides": the downloaded guide's row and the removed one's (not downloaded) read their names.
            await Device.InvokeOnMainThreadAsync(() => ((MainMasterDetailPageViewModel)phone.Activity.ShownPage.BindingContext).AddGuidesCommand.Execute());
            var list = await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            await PhoneApp.Until(() => list.Guides != null);
            // The first label of each row is taken as its name; ordering by id gives 1000 then
            // 1001.
            var names = await Device.InvokeOnMainThreadAsync(() => list.Guides.OrderBy(g => g.GuideId).Select(g => ToolsTests.Tree(ListOf(phone.Showing).ItemView(g)).OfType<Label>().First().Text).ToList());
            Assert.Equal(new[] { "Adult Antimicrobial Guide", "Theatres Guide" }, names);
        }

        [Fact]
        public async Task SecureGuideOpensOnlyAfterTheServerAcceptsItsPin()
        {
            var (phone, myGuides) = await DownloadDemoGuidesAsync();

            // No PIN was seeded, so tapping the secure guide must ask for one instead of opening
            // it.
            await Device.InvokeOnMainThreadAsync(() => ListOf(phone.Showing).TapItem(myGuides.Packages.Single(p => p.GuideId == 1001)));
            var pin = await phone.WaitForAsync<SecureGuidePage, SecureGuidePageViewModel>();
            Assert.NotEqual(1001, SavedProfile.CurrentGuideId);

            // The local server refuses "0000" for this guide.
            await Device.InvokeOnMainThreadAsync(() => pin.PinCode = "0000");
            await Device.InvokeOnMainThreadAsync(() => pin.SubmitCommand.Execute());
            await PhoneApp.Until(() => PlatformDialogs.Alerts.Any(a => a.Title == "Incorrect Pin" && a.Message.Contains("secure")));
            // After the refusal the app settles back on the PIN page and does not navigate
            // anywhere.
            Assert.IsType<SecureGuidePage>(await phone.SettledAsync());
            Assert.NotEqual(1001, SavedProfile.CurrentGuideId);

            // The right PIN shows the guide's disclaimer; the guide opens on Continue.
            await Device.InvokeOnMainThreadAsync(() => pin.PinCode = "1234");
            await Device.InvokeOnMainThreadAsync(() => pin.SubmitCommand.Execute());
            // The accepted PIN leads to the disclaimer, not yet to the guide.
            var disclaimer = await phone.WaitForAsync<PolicyWebView, PolicyWebViewViewModel>();
            Assert.Contains("Theatres staff only.", disclaimer.HtmlContentString);
            // The guide is not made current until the disclaimer is accepted.
            Assert.NotEqual(1001, SavedProfile.CurrentGuideId);
            await Device.InvokeOnMainThreadAsync(() => disclaimer.ContinueCommand.Execute());
            await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            var profile = SavedProfile;
            // The accepted PIN is remembered in the profile under the guide's id, next to the
            // current guide 1001 and its package 2001.
            Assert.Equal((1001, 2001, "1234"), (profile.CurrentGuideId, profile.CurrentPackageId, profile.SecureGuidePins[1001]));
            using var db = new DataContext();
            // The property pattern checks all three package flags at once; Single fails if package
            // 2001 was never stored.
            Assert.True(db.Packages.Single(p => p.PackageId == 2001) is { IsUnlocked: true, IsDisclaimerAccepted: true, IsCurrentGuide: true });
        }

        [Fact]
        public async Task RememberedSecureGuidePinThatTheServerRefusesAsksForThePin()
        {
            // Seeds "0000" as the remembered PIN, which the server refuses, as the previous test
            // shows.
            var (phone, myGuides) = await DownloadDemoGuidesAsync("0000");

            await Device.InvokeOnMainThreadAsync(() => ListOf(phone.Showing).TapItem(myGuides.Packages.Single(p => p.GuideId == 1001)));
            // The refused remembered PIN falls back to the PIN page instead of opening the guide.
            await phone.WaitForAsync<SecureGuidePage, SecureGuidePageViewModel>();
            Assert.NotEqual(1001, SavedProfile.CurrentGuideId);
        }

        [Fact]
        public async Task GuideDisclaimerIsShownAndTheGuideOpensOnlyOnceItIsAccepted()
        {
            // This organisation lists the single guide 1002, which has a disclaimer.
            var phone = await StartInOrganisationAsync("MK-NFH-GEN");
            var list = await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            await PhoneApp.Until(() => list.Guides?.Count == 1);

            await Device.InvokeOnMainThreadAsync(() => list.DownloadCommand.Execute("all"));
            var disclaimer = await phone.WaitForAsync<PolicyWebView, PolicyWebViewViewModel>(60);
            // The disclaimer's text arrives wrapped in an HTML body.
            Assert.Contains("<body><p>This guide is for Northfield Health staff.", disclaimer.HtmlContentString);
            await Device.InvokeOnMainThreadAsync(() => disclaimer.DeclineCommand.Execute());
            // Declining returns to the guide list without making 1002 the current guide.
            Assert.IsType<MoGuideListPage>(await phone.SettledAsync());
            Assert.NotEqual(1002, SavedProfile.CurrentGuideId);
            // IsBusy must be cleared after the decline, or the list could not start another
            // download.
            Assert.False(list.IsBusy);

            // A declined disclaimer is not remembered, so the next download shows it again.
            await Device.InvokeOnMainThreadAsync(() => list.DownloadCommand.Execute("all"));
            disclaimer = await phone.WaitForAsync<PolicyWebView, PolicyWebViewViewModel>(60);
            await Device.InvokeOnMainThreadAsync(() => disclaimer.ContinueCommand.Execute());
            await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            Assert.Equal(1002, SavedProfile.CurrentGuideId);

            // Downloaded and opened again from the guide list, it is not asked again.
            await Device.InvokeOnMainThreadAsync(() => ((MainMasterDetailPageViewModel)phone.Activity.ShownPage.BindingContext).AddGuidesCommand.Execute());
            list = await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            await PhoneApp.Until(() => list.Guides?.Count == 1);
            await Device.InvokeOnMainThreadAsync(() => list.DownloadCommand.Execute("all"));
            // Opening goes straight to the content list; a disclaimer page here would make this
            // wait time out.
            await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>(60);
        }

        [Fact]
        public async Task OrganisationWithoutGuidesLeadsToAnotherOrganisationsGuideWhichOpensOnDownload()
        {
            // Alerts are cleared so the Contains check below cannot pass on an alert left by an
            // earlier test.
            PlatformDialogs.Alerts.Clear();
            var phone = await StartInOrganisationAsync("MK-DEMO-COMM");

            // An organisation without guides sends the app on to the page listing other
            // organisations' active sites.
            var others = await phone.WaitForAsync<FindActivePackage, FindActivePackageViewModel>();
            // The guide list stays at the root of the navigation stack and records that the
            // organisation has none.
            Assert.True(((MoGuideListPageViewModel)phone.Showing.Navigation.NavigationStack[0].BindingContext).NoGuidesForOrganisation);
            Assert.Contains(PlatformDialogs.Alerts, a => a.Title == "No guides for selected Organisation");
            await PhoneApp.Until(() => others.ActiveSites?.Count == 2);

            // A term cut back to two letters within the search's pause shows all sites, and its search is dropped.
            await Device.InvokeOnMainThreadAsync(() => { others.SearchCommand.Execute("north"); others.SearchCommand.Execute("no"); });
            // Waits past the search's pause; had the dropped "north" search run, the count would
            // have fallen to one.
            await Task.Delay(1000);
            Assert.Equal(2, others.ActiveSites.Count);
            // The organisation's name matches in any case; a shorter term searches all sites again.
            await Device.InvokeOnMainThreadAsync(() => others.SearchCommand.Execute("health"));
            await PhoneApp.Until(() => others.ActiveSites.Count == 1);
            // "hospital" brings both sites back.
            await Device.InvokeOnMainThreadAsync(() => others.SearchCommand.Execute("hospital"));
            await PhoneApp.Until(() => others.ActiveSites.Count == 2);

            await Device.InvokeOnMainThreadAsync(() => others.SearchCommand.Execute("north"));
            await PhoneApp.Until(() => others.ActiveSites.Count == 1);
            // Exactly one site is left after "north", so Single picks Northfield Health.
            await Device.InvokeOnMainThreadAsync(() => ListOf(phone.Showing).TapItem(others.ActiveSites.Single()));

            var nfh = await phone.WaitForAsync<MoGuideListPage, MoGuideListPageViewModel>();
            await PhoneApp.Until(() => nfh.Guides != null);
            // The guide list now belongs to the chosen organisation, showing its name and its only
            // guide.
            Assert.Equal(("Northfield Health", 1002), (nfh.Title, nfh.Guides.Single().GuideId));

            // Downloading with nothing selected is the code's failed download.
            Plugin.Toast.CrossToastPopUp.Shown.Clear();
            // "selection" downloads only the selected guides, and none are selected yet.
            await Device.InvokeOnMainThreadAsync(() => nfh.DownloadCommand.Execute("selection"));
            await PhoneApp.Until(() => Plugin.Toast.CrossToastPopUp.Shown.Any(t => t.Message.StartsWith("Guide download failed")));

            // One guide selected is opened straight away.
            await Device.InvokeOnMainThreadAsync(() => ListOf(phone.Showing).TapItem(nfh.Guides.Single()));
            // Tapping a row marks it selected on the view model.
            Assert.True(nfh.IsItemSelected);
            await Device.InvokeOnMainThreadAsync(() => nfh.DownloadCommand.Execute("selection"));
            // The disclaimer's ContinueCommand.Execute is passed as the action to run on the main
            // thread once the page appears.
            await Device.InvokeOnMainThreadAsync((await phone.WaitForAsync<PolicyWebView, PolicyWebViewViewModel>(60)).ContinueCommand.Execute);
            await phone.WaitForAsync<ContentListPage, ContentListPageViewModel>();
            // The opened guide switches the profile's shortcode to this organisation's, NFH.
            Assert.Equal((1002, "NFH"), (SavedProfile.CurrentGuideId, SavedProfile.CurrentShortCode));
        }
    }
}
