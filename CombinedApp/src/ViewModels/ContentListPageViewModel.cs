/*
 * Drives a page that lists package rows as a drill-down tree, with a search box, a recent-searches
 * list and a redirect banner. OnNavigatedTo loads the children of the row passed as parentItem, or
 * the current package's root rows, from the row repository. For a row carrying HTML it also wraps
 * that HTML in scripts for a web view. A tapped row opens another list page or the content page,
 * or first goes through a PIN page and resumes when that page navigates back. Typed text is
 * throttled before PerformSearch queries the repository; recent searches are shared through
 * App.SearchList and redirect answers through App.RedirectCache.
 */
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Converters;
using CombinedApp.Models;
using Xamarin.Essentials;
using CombinedApp.Services;
using CombinedApp.Helpers;
using Prism.Ioc;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using System.Text;
using CombinedApp.Interfaces;

namespace CombinedApp.ViewModels
{
    /// <summary>
    /// Most state sits in bindable properties set through SetProperty so the view updates; the
    /// plain private fields carry state between a tap and a later navigation callback or command.
    /// </summary>
    public class ContentListPageViewModel : ViewModelBase
    {
        private List<PackageRow> _items;
        private List<PackageRowGroup> _itemGroups;
        private bool _isSearchBarVisible;
        private List<PackageRow> _searchResults;
        /// <summary>
        /// Row whose children are listed; set only when a parentItem arrives, and read by the child
        /// query in OnNavigatedTo.
        /// </summary>
        private PackageRow RootItem;
        private bool _isPopupVisible;
        private int _searchBarHeight;
        private bool _searchBarToggle;
        private PackageRow _selectedItem;
        /// <summary>
        /// Row held back behind the medical-device PIN page; OnNavigatedTo opens it once the PIN
        /// page navigates back with a true PinResponse.
        /// </summary>
        private PackageRow _pinItem;
        private bool _isSearchListVisible;
        private List<PackageRowList> _prList;
        private PackageRow _searchSelectedItem;
        private List<SearchResult> _searchResultList;
        private DelegateCommand<TextChangedEventArgs> _searchCommand;
        /// <summary>
        /// Cancelled and replaced on every search keystroke of three or more characters, so only
        /// the newest pending delay can go on to run a search.
        /// </summary>
        private CancellationTokenSource _throttleCts = new CancellationTokenSource();
        private string _searchText = "";
        private HtmlWebViewSource _htmlSource;
        /// <summary>
        /// Set by CheckRedirect when a link is found; RedirectCommand opens it.
        /// </summary>
        private string _redirectUrl = "";
        /// <summary>
        /// Set by PerformBravivexChecks, non-null only when the external app was not found
        /// installed; InstallCommand opens it.
        /// </summary>
        private string _appLink = "";
        private readonly IPinService _pinService;
        private bool _bravivexInstalled = false;
        private bool _isRedirectBannerVisible = false;
        private double _bannerOpacity;

        public List<PackageRowList> PRList
        {
            get { return _prList; }
            set { SetProperty(ref _prList, value); }
        }

        public List<PackageRowGroup> ItemGroups
        {
            get { return _itemGroups; }
            set { SetProperty(ref _itemGroups, value); }
        }

        public PackageRow SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }
        public PackageRow SearchSelectedItem
        {
            get { return _searchSelectedItem; }
            set { SetProperty(ref _searchSelectedItem, value); }
        }

        public bool SearchBarToggle
        {
            get { return _searchBarToggle; }
            set { SetProperty(ref _searchBarToggle, value); }
        }
        public int SearchBarHeight
        {
            get { return _searchBarHeight; }
            set { SetProperty(ref _searchBarHeight, value); }
        }        
        
        public bool IsSearchBarVisible
        {
            get { return _isSearchBarVisible; }
            set { SetProperty(ref _isSearchBarVisible, value); }
        }

        public bool IsPopupVisible
        {
            get { return _isPopupVisible; }
            set { SetProperty(ref _isPopupVisible, value); }
        }

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        public bool IsSearchListVisible
        {
            get { return _isSearchListVisible; }
            set { SetProperty(ref _isSearchListVisible, value); }
        }

        /// <summary>
        /// Each read of these expression-bodied command properties builds a new DelegateCommand;
        /// this one only logs the display orientation.
        /// </summary>
        public DelegateCommand SizeChangedCommand => new DelegateCommand(ExecuteSizeChangedCommand);

        private void ExecuteSizeChangedCommand()
        {
            Logger.Debug("rotated: " + DeviceDisplay.MainDisplayInfo.Orientation);
        }

        public List<PackageRow> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public List<SearchResult> SearchResultList
        {
            get { return _searchResultList; }
            set { SetProperty(ref _searchResultList, value); }
        }

        public HtmlWebViewSource HtmlSource
        {
            get { return _htmlSource; }
            set { SetProperty(ref _htmlSource, value); }
        }

        /// <summary>
        /// The async tap handlers run inside these lambdas, so the command returns to the view
        /// before navigation finishes.
        /// </summary>
        public DelegateCommand ListItemTappedCommand => new DelegateCommand(async () => await ExecuteItemTappedCommand());
        public DelegateCommand SearchListItemTappedCommand => new DelegateCommand(async () => await ExecuteSearchItemTappedCommand());

        public DelegateCommand SearchFocusedCommand => new DelegateCommand(ExecuteSearchFocusedCommand);
        public DelegateCommand SearchUnfocusedCommand => new DelegateCommand(ExecuteSearchUnfocusedCommand);

        public DelegateCommand TogglePopupCommand => new DelegateCommand(ExecuteTogglePopupCommand);

        public DelegateCommand SearchTappedCommand => new DelegateCommand(ExecuteSearchTappedCommand);

        private void ExecuteSearchTappedCommand()
        {
            App.KeyboardManager.DismissKeyboard();
        }

        /// <summary>
        /// Assigned on each OnNavigatedTo rather than in the constructor, and cleared in Destroy.
        /// </summary>
        public DelegateCommand<TextChangedEventArgs> SearchCommand
        {
            get { return _searchCommand; }
            set { SetProperty(ref _searchCommand, value); }
        }

        public List<PackageRow> SearchResults
        {
            get { return _searchResults; }
            set { SetProperty(ref _searchResults, value); }
        }

        public bool IsRedirectBannerVisible
        {
            get => _isRedirectBannerVisible;
            set => SetProperty(ref _isRedirectBannerVisible, value);
        }

        public double BannerOpacity
        {
            get => _bannerOpacity;
            set => SetProperty(ref _bannerOpacity, value);
        }

        public DelegateCommand RedirectCommand { get; set; }
        public DelegateCommand DismissCommand { get; set; }
        public DelegateCommand InstallCommand { get; set; }

        public bool BravivexInstalled
        {
            get => _bravivexInstalled;
            set => SetProperty(ref _bravivexInstalled, value);
        }

        /// <summary>
        /// Starts with the search bar shown at height 50, the search list and redirect banner
        /// hidden; the banner commands are built once here, unlike the expression-bodied commands
        /// above.
        /// </summary>
        public ContentListPageViewModel(INavigationService navigationService, IPinService pinService)
          : base(navigationService)
        {
            _pinService = pinService;
            IsSearchBarVisible = true;
            IsSearchListVisible = false;
            SearchBarHeight = 50;
            SearchBarToggle = true;
            IsRedirectBannerVisible = false;
            BravivexInstalled = false;

            RedirectCommand = new DelegateCommand(OnRedirectCommandExecuted);
            DismissCommand = new DelegateCommand(OnDismissCommandExecuted);
            InstallCommand = new DelegateCommand(OnInstallCommandExecuted);

            // A guide id of 0 means none has been chosen. The leading slash makes this an absolute
            // Prism navigation that replaces the stack; the call is not awaited, so construction
            // carries on.
            if (App.UserProfile.CurrentGuideId == 0)
            {
                // Redirect before we do anything.
                NavigationService.NavigateAsync("/NavigationPage/SelectPackagePage");
            }
        }

        private void ExecuteTogglePopupCommand()
        {
            IsPopupVisible = !IsPopupVisible;
        }

        /// <summary>
        /// Back navigations keep the loaded list and only deal with the PIN return; other
        /// navigations load rows at most once per instance, because a set Items ends the method
        /// early.
        /// </summary>
        async public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var navigationMode = parameters.GetNavigationMode();

            // Returning for verification pin, as parent function complete update this page again.
            if (navigationMode == NavigationMode.Back && parameters != null && parameters.ContainsKey("PinResponse") && (bool)parameters["PinResponse"])
            {
                // Opens the content page for _pinItem after the PIN page reported success; the
                // rest of the method still runs, and since the mode is Back it skips reloading the
                // list.
                await Device.InvokeOnMainThreadAsync(NavigateToContentWebViewAsync);
            }

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var packageRowRepository = sc.Resolve<IPackageRowRepository>();

                // A fresh command is made on each navigation; it forwards every text change to
                // ExecuteSearch.
                SearchCommand = new DelegateCommand<TextChangedEventArgs>(OnSearchTextChanged);

                // Recent searches are built only while App.SearchList is null;
                // UpdateSearchHistoryList is async void, so the list may still be null when this
                // method moves on.
                if (App.SearchList == null)
                {
                    UpdateSearchHistoryList();
                }

                var data = new List<PackageRow>();

                string searchTerm = null;
                // The term arrives when a row was tapped with text in the search box; it drives
                // the highlighting in the HTML built below.
                if (parameters.ContainsKey("searchTerm"))
                {
                    searchTerm = (string)parameters["searchTerm"];
                }

                if (navigationMode != NavigationMode.Back)
                {
                    // When a previous load found no rows, Items is still null, so a later forward
                    // navigation to this same instance tries the load again.
                    if (Items != null)
                    {
                        return;
                    }

                    // Without a parent row the page shows the current package's root rows under
                    // the title "Guidelines"; titles go through HtmlDecode so entities such as
                    // &amp; show as characters.
                    var parentItem = parameters["parentItem"] as PackageRow;
                    if (parentItem != null)
                    {
                        RootItem = parentItem;
                        Title = HttpUtility.HtmlDecode(parentItem.Title);
                    }
                    else
                    {
                        Title = "Guidelines";
                    }

                    if (parentItem != null)
                    {
                        // Children of the parent, excluding drug rows, sorted by their Order
                        // field.
                        var funcItems = await packageRowRepository.FindAllAsync(
                            p => p.ParentId == RootItem.Id && !p.IsDrug);
                        if (funcItems != null)
                        {
                            data = funcItems.OrderBy(o => o.Order).ToList();
                            if (searchTerm != null) data.ToFormattedPackageRows(searchTerm);
                        }

                        // Posted to the main thread and not awaited, so the list loads without
                        // waiting on the package lookup.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            using (var packageScope = ContainerLocator.Container.CreateScope())
                            {
                                var packageRepository = packageScope.Resolve<IPackageRepository>();
                                // No banner when the row belongs to the package already current;
                                // otherwise the row's own package supplies the organisation and
                                // sector names shown on a banner in the Warning colour.
                                if (App.UserProfile.CurrentPackageId == parentItem?.PackageId)
                                {
                                    return;
                                }

                                var parentPackage = await packageRepository.FindAsync(p => p.PackageId == parentItem.PackageId);
                                if (parentPackage != null)
                                {
                                    CurrentOrganisationName = parentPackage.AppSite.OrganisationName;
                                    CurrentSectorName = parentPackage.SectorName;
                                    BannerColor = (Color)Application.Current.Resources["Warning"];
                                    IsBannerAnimating = true;
                                }
                            }
                        });
                    }
                    else
                    {
                        // Root rows are those with no parent in the current package. When exactly
                        // one exists, the list skips it and shows its children, and does so once
                        // more one level down, with the title following each single row skipped.
                        // Example: one root "Guide" whose only child "Adults" has 12 children
                        // gives the title "Adults" and 12 listed rows.
                        var rootItems = await packageRowRepository.FindAllAsync(
                            p => p.ParentId == null && !p.IsDrug && p.PackageId == App.UserProfile.CurrentPackageId);
                        data = rootItems.ToList();

                        if (data.Count == 1)
                        {
                            var newParentId = data.First().Id;
                            Title = HttpUtility.HtmlDecode(data.First().Title);
                            var rootItems2 = await packageRowRepository.FindAllAsync(
                                p => p.ParentId == newParentId && !p.IsDrug && p.PackageId == App.UserProfile.CurrentPackageId);

                            data = rootItems2.ToList();
                            if (data.Count == 1)
                            {
                                var newParentIdLevel2 = data.First().Id;
                                Title = HttpUtility.HtmlDecode(data.First().Title);
                                var rootItems3 = await packageRowRepository.FindAllAsync(
                                    p => p.ParentId == newParentIdLevel2 && !p.IsDrug && p.PackageId == App.UserProfile.CurrentPackageId);

                                data = rootItems3.ToList();
                            }

                        }

                        if (data != null)
                        {
                            data = new List<PackageRow>(data);
                        }
                    }

                    if (data.Count > 0)
                    {
                        // Rows are formatted with an empty term, so nothing is highlighted, and
                        // sorted again by Order; with no rows Items stays null.
                        Items = data.ToFormattedPackageRows("").OrderBy(o => o.Order).ToList();
                    }

                    // Only a parent row with its own HTML gets a web view source; the child list
                    // above is loaded either way.
                    if (parentItem!=null && !string.IsNullOrEmpty(parentItem.ContentHtml))
                    {
                        var htmlBody = parentItem.ContentHtml;
                        // The wrapper tags are stripped so the stored body can sit between the
                        // injected script blocks as one fragment; Replace is case-sensitive, so
                        // only these exact lower-case tags are removed.
                        htmlBody = htmlBody.Replace("<html>", "");
                        htmlBody = htmlBody.Replace("</html>", "");
                        htmlBody = htmlBody.Replace("<body>", "");
                        htmlBody = htmlBody.Replace("</body>", "");
                        htmlBody = htmlBody.Replace("<head>", "");
                        htmlBody = htmlBody.Replace("</head>", "");

                        var shortCode = parentItem.OrganisationShortCode;

                        string baseUrl = "";
                        switch (Device.RuntimePlatform)
                        {
                            case Device.iOS:
                                baseUrl = $"{FileSystem.AppDataDirectory}/";
                                break;
                            case Device.Android:
                                baseUrl = $"file://{FileSystem.AppDataDirectory}/";
                                break;
                            default:
                                throw new NotImplementedException("Platform not supported");
                        }
                        // jQuery has to load first because the later script extends jQuery.fn and
                        // uses $(document).ready.
                        var scriptSection = @"<script src=""calc/js/jquery-1.9.1.min.js""></script>
                                              <link rel=""stylesheet"" type=""text/css"" href=""global/guide.css""></link>
                                              <style>.searchHighlight{color:#d14;background-color:#faf2cc;font-weight:700}</style>";

                        // Defines the global searchTerm that the ready handler reads;
                        // JavaScriptStringEncode escapes quotes and backslashes so the term cannot
                        // close the string literal. With no term it is null and nothing is
                        // highlighted.
                        var searchTermSection = (searchTerm != null) ? $"<script> var searchTerm =\"{HttpUtility.JavaScriptStringEncode(searchTerm)}\";</script>" : "<script> var searchTerm = null;</script>";

                        // Braces are doubled because this is an interpolated string. The highlight
                        // helper escapes characters such as "." or "(" before building its RegExp,
                        // so the term is matched as literal text.
                        var imageSection = $@"<script>
                            jQuery.fn.highlight = function (str, className) {{
		                        var regex = new RegExp(str.replace(/[.*+?^${{}}()|[\]\\]/g, ""\\$&""), ""gi"");
		                        return this.each(function () {{
		                            $(this).contents().filter(function() {{
		                                return this.nodeType == 3 && this.nodeValue.search(regex) >= 0;
		                            }}).replaceWith(function() {{
		                                return (this.nodeValue || """").replace(regex, function(match) {{
		                                    return ""<span class=\"""" + className + ""\"">"" + match + ""</span>"";
		                                }});
		                            }});
		                        }});
		                    }};
                            $(document).ready(function() {{
                                $(""img[data-appsrc]"").each(function(e) {{
                                $(this).attr('src','UserImages/{shortCode}' + '/'+$(this).attr('data-appsrc'));
                                }});
                                $(""a[data-objid]"").each(function(e) {{
                                    $(this).attr('href','gl://'+$(this).attr('data-objid')+'.html');
                                }});
                                $(""a[data-href]"").each(function(e) {{
                                    $(this).attr('href',$(this).attr('data-href'));
                                }});
                                if (searchTerm != null)
                                {{
                                    $("" * "").highlight(searchTerm, 'searchHighlight');

                                    var $scrollTo = $('.searchHighlight');
                                    if ($scrollTo.length) window.scroll({{
                                    top: $scrollTo.offset().top,
                                        left: 0,
                                        behavior: 'smooth'
                                    }});
                                }}
                            }});
                         </script>";


                        HtmlSource = new HtmlWebViewSource
                        {
                            Html = scriptSection + searchTermSection + htmlBody + imageSection,
                            BaseUrl = baseUrl
                        };
                    }
                }
            }



            // Passes the stored _pinItem rather than SelectedItem, which the tap handler cleared
            // before the PIN page returned.
            async Task NavigateToContentWebViewAsync()
            {
                var ParentNav = new NavigationParameters();
                ParentNav.Add("parentItem", _pinItem);

                var result = await NavigationService.NavigateAsync("ContentWebViewPage", ParentNav);
                Logger.Debug($"Result : {result}");


            }
            void OnSearchTextChanged(TextChangedEventArgs args)
            {
                ExecuteSearch(args);
            }
        }

        /// <summary>
        /// Builds the recent-searches list shared through App.SearchList. Each history element is a
        /// sequence of entries; elements are ranked by how many entries they hold, and the first
        /// entry of each stands for it. Only entries whose tapped row is among the rows found for
        /// GetRecentSearchAsync(1) are kept. With an empty history nothing is replaced, so
        /// App.SearchList keeps its previous value.
        /// </summary>
        private async void UpdateSearchHistoryList()
        {
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var searchResultRepository = sc.Resolve<ISearchResultRepository>();
                var searchHistory = await searchResultRepository.GetSearchHistoryAsync();

                if (searchHistory.Count() > 0)
                {
                    // Only rows tapped in these recent searches are loaded, which limits which
                    // history entries can appear.
                    var recentSearchesList = await searchResultRepository.GetRecentSearchAsync(1);

                    var packageRowRepository = sc.Resolve<IPackageRowRepository>();
                    ICollection<PackageRow> guideList =
                        await packageRowRepository.FindAllAsync(i =>
                            recentSearchesList.Select(r => r.TappedRowId).Contains(i.Id));

                    if (guideList != null)
                    {
                        // Example: elements holding 5, 2 and 7 entries come out in the order 7, 5,
                        // 2, each represented by its first entry.
                        var topSearches = searchHistory.OrderByDescending(o => o.Count()).Select(p => p.FirstOrDefault());
                        var matchedSearches = topSearches.Where(o => guideList.Select(u => u.Id).Contains(o.TappedRowId));

                        if (matchedSearches == null)
                            return;

                        var recentSearchResultVm = new List<PackageRow>();

                        foreach (var result in matchedSearches)
                        {
                            // First cannot fail here, because matchedSearches holds only entries
                            // whose TappedRowId is in guideList.
                            var matchingGuide = guideList.First(o => o.Id == result.TappedRowId);

                            // A display-only row: it reuses the tapped row's Id, so a list page
                            // opened from it queries that row's children. It has no parent or
                            // sibling links, and its title joins term and guide title, e.g.
                            // "asthma, Adult Asthma".
                            var recentResult = new PackageRow
                            {
                                Id = result.TappedRowId,
                                Title = (result.SearchTerm) + ", " + matchingGuide.Title,
                                Summary = String.Format(NameProviders.RecentSearchProvider.TextFormat, result.SearchTerm,
                                    matchingGuide.Title),
                                OrganisationShortCode = matchingGuide.OrganisationShortCode,
                                GuideName = matchingGuide.GuideName,
                                Group = "Recent Searches",
                                ParentId = null,
                                PreviousId = null,
                                NextId = null,
                                OdsCode = matchingGuide.OdsCode
                            };

                            recentSearchResultVm.Add(recentResult);
                        }

                        // Replaces the shared list with one "Recent Searches" group; PRList only
                        // picks it up on the next focus of an empty box or the next clearing of
                        // the search box.
                        App.SearchList = new List<PackageRowList>()
                        {
                            new PackageRowList("Recent Searches", recentSearchResultVm)
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Picks the destination from the selected row. Levels below 50 open another list page, the
        /// variant with content when the row has HTML. Medical-device rows whose organisation PIN
        /// has not been checked go to the PIN page, and everything else opens the content web view.
        /// Any search box text is passed on so the next page can highlight it.
        /// </summary>
        private async Task ExecuteItemTappedCommand()
        {
            if (SelectedItem == null)
            {
                return;
            }

            Logger.Debug("Tapped Item is : " + SelectedItem.Title);
            var navigationParams = new NavigationParameters();
            navigationParams.Add("parentItem", SelectedItem);
            if (!String.IsNullOrEmpty(SearchText))
            {
                navigationParams.Add("searchTerm", SearchText);
            }

            // Example: a row at Level 3 with ContentHtml opens ContentListPageWithContent; a row
            // at Level 60 opens ContentWebViewPage unless the PIN branch applies.
            if (SelectedItem.Level < 50)
            {
                INavigationResult clpResult = null;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    if (!String.IsNullOrEmpty(SelectedItem.ContentHtml))
                        clpResult = await NavigationService.NavigateAsync("ContentListPageWithContent", navigationParams);
                    else
                        clpResult = await NavigationService.NavigateAsync("ContentListPage", navigationParams);

                    if (!clpResult.Success)
                    {
                        Logger.Error(clpResult.Exception, "Nav Error ContentListPage -> ContentListPage : ");
                    }
                });
            }
            else if (SelectedItem.IsMedicalDevice && !_pinService.CheckMedicalDevicePin(SelectedItem.OrganisationShortCode))
            {
                // Kept so OnNavigatedTo can open this row when the PIN page navigates back with
                // PinResponse true.
                _pinItem = SelectedItem;
                // The PIN is that of the row's own organisation, which for a row reached from a
                // search may not be the current guide's.
                PackageModel rowGuide;
                using (var sc = ContainerLocator.Container.CreateScope())
                    rowGuide = await sc.Resolve<IPackageRepository>().FindAsync(p => p.PackageId == SelectedItem.PackageId);
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // The PIN page receives the expected PIN from the row's own package site,
                    // together with the organisation short code.
                    var parameters = new NavigationParameters
                    {
                        { "mdPin", rowGuide.AppSite.MedicalDevicePin },
                        { "shortCode", SelectedItem.OrganisationShortCode }
                    };
                    await NavigationService.NavigateAsync("MedicalDevicePinPage", parameters);
                });
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var result = await NavigationService.NavigateAsync("ContentWebViewPage", navigationParams);
                    Logger.Debug($"Result : {result}");
                });
            }

            // Clearing the selection lets the same row be tapped again after returning. The PIN
            // branch keeps the row for the content page it opens once the PIN is accepted.
            SelectedItem = null;
        }

        /// <summary>
        /// Opens a search hit without modal navigation or animation, then records the tap once the
        /// navigation call returns. It saves a SearchResult stamped in UTC, rebuilds App.SearchList
        /// and records a metric whose ref3 is "term,title". The selection is cleared last so the
        /// same hit can be tapped again.
        /// </summary>
        private async Task ExecuteSearchItemTappedCommand()
        {
            if (SearchSelectedItem == null)
            {
                return;
            }

            Logger.Debug("Tapped Item is : " + SearchSelectedItem.Title);
            var ParentNav = new NavigationParameters();
            ParentNav.Add("parentItem", SearchSelectedItem);
            if (SearchText != "")
            {
                ParentNav.Add("searchTerm", SearchText);
            }

            // Level below 50 opens a list page for the hit's children, anything higher its content
            // page.
            if (SearchSelectedItem.Level < 50)
            {
                await NavigationService.NavigateAsync("ContentListPage", ParentNav, false, false);
            }
            else
            {
                await NavigationService.NavigateAsync("ContentWebViewPage", ParentNav, false, false);
            }


            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var searchResultRepository = sc.Resolve<ISearchResultRepository>();

                var searchResult = new SearchResult
                {
                    DateTime = DateTime.UtcNow,
                    TappedRowUniqueId = SearchSelectedItem.UniqueId,
                    SearchTerm = SearchText,
                    TappedRowId = SearchSelectedItem.Id,
                    TappedRowTitle = SearchSelectedItem.Title,
                    UserProfileGuid = App.UserProfile.UserGuid
                };

                await searchResultRepository.AddAsync(searchResult);
                // Not awaited; the history list is rebuilt in the background after the new entry
                // has been saved.
                UpdateSearchHistoryList();

                // record tapping on search result
                var recorder = sc.Resolve<IRecordMetric>();
                await recorder.RecordMetric(MetricType.PackageRow, ref3: $"{SearchText},{SearchSelectedItem.Title}");
            }

            SearchSelectedItem = null;
        }

        /// <summary>
        /// With an empty box the list shows the recent searches; with text it keeps the last search
        /// results.
        /// </summary>
        private void ExecuteSearchFocusedCommand()
        {
            if (String.IsNullOrEmpty(SearchText))
            {
                PRList = App.SearchList;
            }

            IsSearchListVisible = true;
        }

        private void ExecuteSearchUnfocusedCommand()
        {
        }

        /// <summary>
        /// Handles each text change. Clearing the box shows the recent searches again, and it hides
        /// the list only when more than one character went at once, as with a clear button: "ab" to
        /// "" hides it, "a" to "" keeps it. Text of one or two characters does nothing.
        /// </summary>
        void ExecuteSearch(TextChangedEventArgs args)
        {
            if (args?.NewTextValue == null && args?.OldTextValue == null)
                return;

            if (String.IsNullOrEmpty(args.NewTextValue))
            {
                if (args?.OldTextValue?.Length > 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsSearchListVisible = false;
                    });
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    PRList = App.SearchList;
                });
                return;
            }
            else
            {
                string newValue = args.NewTextValue;
                if (newValue.Length <= 2)
                    // Wait until they've typed 3 characters before trying to search!
                    return;

                // Swaps in a fresh token source and cancels the previous one, so a delay started
                // by an earlier keystroke ends cancelled; the Token read below belongs to the new
                // source.
                Interlocked.Exchange(
                        ref _throttleCts,
                        new CancellationTokenSource()).Cancel();

                // The search runs only if 250 ms pass with no newer keystroke, because
                // OnlyOnRanToCompletion skips cancelled delays. Typing "asth" and then "asthm" 100
                // ms later searches only "asthm". The continuation is scheduled on the caller's
                // synchronization context, which must exist when this runs.
                Task.Delay(TimeSpan.FromMilliseconds(250), _throttleCts.Token)
                    .ContinueWith(delegate { PerformSearch(args.NewTextValue); },
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Asks for up to 100 rows matching the lower-cased term in the current package's search
        /// scope. It splits them into the current organisation's hits, keeping the first 30, and
        /// other organisations' hits, keeping the first 20, both formatted for the term. When
        /// nothing matches, PRList keeps its previous content. The search is recorded as a metric
        /// whenever it gets past the first check.
        /// </summary>
        async private void PerformSearch(string searchTerm)
        {
            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var packageRowRepository = sc.Resolve<IPackageRowRepository>();
                // Nothing is searched or recorded when the term is empty or no package is current.
                if (String.IsNullOrEmpty(searchTerm) || App.UserProfile.CurrentPackageId == 0)
                {
                    return;
                }

                // The term is lower-cased before the repository search, and at most 100 rows come
                // back. ConfigureAwait(false) means the code after this point is not guaranteed to
                // resume on the UI thread, so the bound list is set on the main thread.
                var data =
                    (await packageRowRepository
                        .SearchAsync(searchTerm.ToLowerInvariant(), App.UserProfile.CurrentPackageId, 100)
                        .ConfigureAwait(false)).ToList();

                if (data.Count > 0)
                {
                    // Example: 45 current and 8 other hits show as 30 under the organisation name
                    // and 8 under "Other Organisations"; the second group is added even when it is
                    // empty.
                    var currentSearchResults = data.Where(i => i.OrganisationShortCode == App.UserProfile.CurrentShortCode).ToList()
                        .ToFormattedPackageRows(searchTerm);
                    var otherSearchResults = data.Where(i => i.OrganisationShortCode != App.UserProfile.CurrentShortCode).ToList()
                        .ToFormattedPackageRows(searchTerm);

                    var currentPRL = new PackageRowList();
                    currentPRL.AddRange(currentSearchResults.Take(30));
                    currentPRL.Heading = App.UserProfile.CurrentGuideSite.OrganisationName;

                    var otherPRL = new PackageRowList();
                    otherPRL.AddRange(otherSearchResults.Take(20));
                    otherPRL.Heading = "Other Organisations";

                    var prList = new List<PackageRowList>() { currentPRL, otherPRL };
                    Device.BeginInvokeOnMainThread(() => PRList = prList);
                }

                // record search action
                var recorder = sc.Resolve<IRecordMetric>();
                // The metric call runs on the thread pool and is waited on synchronously, so the
                // scope is not disposed until it completes.
                Task.Run(async () => await recorder.RecordMetric(MetricType.Search, ref3: searchTerm)).GetAwaiter()
                    .GetResult();
            }
        }

        /// <summary>
        /// Clears the search command so the view has nothing left to call once the page is
        /// destroyed.
        /// </summary>
        public override void Destroy()
        {
            SearchCommand = null;
        }

        // Queries the Source API and returns the link.
        private async Task<bool> CheckRedirect(string shortcode)
        {
            // Answers are cached per short code, empty ones included, so each code reaches the API
            // once while the cache holds it. A cached or fresh non-empty link shows the banner at
            // full opacity and stores the link for RedirectCommand; a false result leaves the
            // banner as it was.
            if (App.RedirectCache.TryGetValue(shortcode, out string url))
            {
                // cache hit
                if (!string.IsNullOrEmpty(url))
                {
                    // populate properties, and set visible
                    IsRedirectBannerVisible = true;
                    BannerOpacity = 1;
                    _redirectUrl = url;
                    return true;
                }

                // cache hit - but no URL, so return false.
                return false;
            }

            // else: Go get the url from the Source API.
            var link = await GetRedirectUrlAsync(shortcode);
            
            // Cache the result.
            App.RedirectCache[shortcode] = link;

            // populate properties, and set visible
            if (!string.IsNullOrEmpty(link))
            {
                IsRedirectBannerVisible = true;
                BannerOpacity = 1;
                _redirectUrl = link;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Posts the JSON body {"devos":3} with an x-api-key header to the redirect endpoint for
        /// the short code. For a success response, the "link" property of the returned JSON object
        /// is returned as text. A non-success status, an object with no properties or any exception
        /// gives null. If the object has properties but no "link", the indexer yields null,
        /// ToString throws, and the catch returns null.
        /// </summary>
        private static async Task<string> GetRedirectUrlAsync(string shortcode)
        {
            // API URL
            string url = Constants.BravivexRedirectUrl + shortcode;

            // Load the API Key
            var apikey = Constants.BravivexApiKey;

            // Create HttpClient instance
            using var client = new HttpClient();

            // Add the API key to the request headers
            client.DefaultRequestHeaders.Add("x-api-key", apikey);

            // Send POST request
            try
            {
                var requestBody = new { devos = 3 };
                var content = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(url, content);

                // Check if the request was successful
                if (response.IsSuccessStatusCode)
                {
                    // Parse the JSON response
                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    // Deserialize the JSON content to get the 'link'
                    var jsonObject = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(jsonResponse);
                    return jsonObject.HasValues ? jsonObject["link"].ToString() : null;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Opens the stored redirect link and leaves the banner showing.
        /// </summary>
        private async void OnRedirectCommandExecuted()
        {
            App.BrowserLauncher.LaunchBrowser(_redirectUrl);
        }

        /// <summary>
        /// Opens the install link and hides the banner; _appLink is null when the app was found
        /// installed.
        /// </summary>
        private async void OnInstallCommandExecuted()
        {
            App.BrowserLauncher.LaunchBrowser(_appLink);
            IsRedirectBannerVisible = false;
        }

        private void OnDismissCommandExecuted()
        {
            IsRedirectBannerVisible = false;
        }

        /// <summary>
        /// Runs the redirect check for the current organisation's short code. When a link exists,
        /// it records whether the external app is installed, keeps an install link only if it is
        /// not, and shows the banner; otherwise it hides the banner. Being async void, callers
        /// cannot await it or observe its exceptions.
        /// </summary>
        public async void PerformBravivexChecks()
        {
            // check if guideline has a redirect.
            bool activeRedirect = await CheckRedirect(App.UserProfile.CurrentShortCode);

            if (activeRedirect)
            {
                // check if app installed
                bool installed = App.AppChecker.IsAppInstalled("eolas-app://");
                BravivexInstalled = installed;

                // get link
                _appLink = installed ? null : Constants.GetBravivexAppLink;

                IsRedirectBannerVisible = true;
            }
            else
            {
                IsRedirectBannerVisible = false;
            }
        }
    }
}
