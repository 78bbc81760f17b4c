/*
 * Shows one content row as HTML in a web view, with a search box, a radial toolbar and handling
 * for links tapped inside the page. On a forward navigation OnNavigatedTo reads the "parentItem"
 * parameter and loads that row's child rows. It builds the page through ContentHelper, hands it to
 * the web view through SetHtmlSourceForDevice, and offers to fetch any images the file service
 * reports as missing. On a back navigation it only passes an optional "gotoNode" to the content
 * loader. Links go through ExecuteLinkClickedCommand, search text is throttled before
 * PerformSearch runs, and each method resolves its repositories from a fresh container scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Amazon.CognitoIdentity.Model;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Models;
using CombinedApp.Resources;
using CombinedApp.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Constants = CombinedApp.Helpers.Constants;

namespace CombinedApp.ViewModels;

/// <summary>
/// Commands and bindable properties for the content page. ParentItem is the shared state that the
/// toolbar actions, the metrics and the link handling all read after OnNavigatedTo has set it.
/// </summary>
public class ContentWebViewPageViewModel : ViewModelBase
{
    private readonly IProfileService _profileService;
    private readonly IRecordMetric _recorder;
    private readonly IMissingFileService _fileService;
    private readonly IPageDialogService _pageDialogService;
    private readonly IContentLoaderService _contentLoaderService;

    private string _htmlString;
    private HtmlWebViewSource _htmlSource;
    private UrlWebViewSource _urlSource;
    /// <summary>
    /// Holds whichever source SetHtmlSourceForDevice built last: a UrlWebViewSource on iOS or an
    /// HtmlWebViewSource on Android.
    /// </summary>
    private WebViewSource _commonSource;
    private List<PackageRowList> _searchItems;
    private bool _isSearchListVisible;
    private DelegateCommand<TextChangedEventArgs> _searchCommand;
    private PackageRow _searchSelectedItem;
    private string _siteName;
    private bool _isBookmarked;
    private bool _isRadialMenuOpen;
    private bool _hideOnLandscape;
    /// <summary>
    /// Receives the FileDownload entries for missing images that are not already waiting in the
    /// download repository.
    /// </summary>
    private IDownloadTaskManager _dl;
    public List<PackageRowList> SearchItems
    {
        get => _searchItems;
        set => SetProperty(ref _searchItems, value);
    }

    public string HtmlString
    {
        get => _htmlString;
        set => SetProperty(ref _htmlString, value);
    }

    public HtmlWebViewSource HtmlSource
    {
        get => _htmlSource;
        set => SetProperty(ref _htmlSource, value);
    }

    public WebViewSource CommonSource
    {
        get => _commonSource;
        set => SetProperty(ref _commonSource, value);
    }

    public UrlWebViewSource UrlSource
    {
        get => _urlSource;
        set => SetProperty(ref _urlSource, value);
    }
        
    /// <summary>
    /// Each read of these expression-bodied getters builds a new command object that wraps one of
    /// the private handlers below.
    /// </summary>
    public DelegateCommand<WebNavigatingEventArgs> NavigatingCommand => new DelegateCommand<WebNavigatingEventArgs>(ExecuteLinkClickedCommand);
    public DelegateCommand SearchListItemTappedCommand => new DelegateCommand(async () => await ExecuteItemTappedCommand());
    public DelegateCommand ShareCommand => new DelegateCommand(async () => await ExecuteShareCommand());

    public bool HideOnLandscape
    {
        get => _hideOnLandscape;
        set 
        {
            SetProperty(ref _hideOnLandscape, value);
        }
    }
    public DelegateCommand SizeChangedCommand => new DelegateCommand(ExecuteSizeChangedCommand);


    /// <summary>
    /// ExecuteSearch swaps this source on every search it queues. Cancelling the source it replaced
    /// drops the delayed search that was still pending.
    /// </summary>
    private CancellationTokenSource _throttleCts = new CancellationTokenSource();
    private string _searchText = "";
    private string WebContentBaseUrl = "";

    private void ExecuteSizeChangedCommand()
    {
        // The value is false only when the display reports landscape, and true for portrait and
        // any other orientation value.
        HideOnLandscape = DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Landscape;
    }

    public bool IsBookmarked
    {
        get => _isBookmarked;
        set => SetProperty(ref _isBookmarked, value);
    }

    private async Task ExecuteShareCommand()
    {
    }

    /// <summary>
    /// Set once, on the first forward navigation into this instance. Because OnNavigatedTo returns
    /// early while it is non-null, later forward navigations keep the content that is already
    /// loaded.
    /// </summary>
    public PackageRow ParentItem { get; set; }

    public string SiteName
    {
        get => _siteName;
        set => SetProperty(ref _siteName, value);
    }

    public bool IsRadialMenuOpen
    {
        get => _isRadialMenuOpen;
        set => SetProperty(ref _isRadialMenuOpen, value);
    }

    /// <summary>
    /// The toolbar passes a plain name such as "Bookmark" or "Like", which ExecuteToobarCommand
    /// matches exactly.
    /// </summary>
    public DelegateCommand<string> ToolbarItemClickedCommand => new DelegateCommand<string>(ExecuteToobarCommand);

    /// <summary>
    /// Unlike the other commands, this one has a setter. OnNavigatedTo creates it and Destroy sets
    /// it back to null.
    /// </summary>
    public DelegateCommand<TextChangedEventArgs> SearchCommand
    {
        get => _searchCommand;
        set => SetProperty(ref _searchCommand, value);
    }

    public DelegateCommand SearchFocusedCommand => new DelegateCommand(ExecuteSearchFocusedCommand);

    public DelegateCommand SearchUnfocusedCommand => new DelegateCommand(ExecuteSearchUnfocusedCommand);

    public PackageRow SearchSelectedItem
    {
        get => _searchSelectedItem;
        set => SetProperty(ref _searchSelectedItem, value);
    }

    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    public bool IsSearchListVisible
    {
        get => _isSearchListVisible;
        set => SetProperty(ref _isSearchListVisible, value);
    }
    /// <summary>
    /// Reads App.UserProfile.CurrentGuideSite.Name right away, so a profile with a current guide
    /// site must exist before this view model is built.
    /// </summary>
    public ContentWebViewPageViewModel(INavigationService navigationService, IRecordMetric recorder,IProfileService profileService,
        IMissingFileService missingFileService, IDownloadTaskManager downloadTaskManager, IPageDialogService pageDialogService, IContentLoaderService contentLoaderService) : base(navigationService)
    {
        _profileService = profileService;
        _recorder = recorder;
        _fileService = missingFileService;
        _dl = downloadTaskManager;
        _pageDialogService = pageDialogService;
        _contentLoaderService = contentLoaderService;
        IsSearchListVisible = false;
        SiteName = App.UserProfile.CurrentGuideSite.Name;
        IsRadialMenuOpen = false;
        IsBookmarked = false;
    }

    /// <summary>
    /// This is async void, so callers get control back at the first await. Exceptions rethrown
    /// inside the loading block escape to the synchronization context instead of the navigation
    /// service.
    /// </summary>
    public override async void OnNavigatedTo(INavigationParameters parameters)
    {
        base.OnNavigatedTo(parameters);
        // Going back to this page does not reload it. A "gotoNode" row, if one was passed, is
        // handed to the content loader service instead.
        if (parameters.GetNavigationMode() == NavigationMode.Back)
        {
            var gotoNode = (PackageRow)parameters["gotoNode"];
            if (gotoNode != null)
                await _contentLoaderService.NavigateToNode(gotoNode);
        }
        else
        {
            // The repositories resolved here live only as long as this scope, which is disposed
            // when loading finishes.
            using (var scope = ContainerLocator.Container.CreateScope())
            {
                var _packageDb = scope.Resolve<IPackageRepository>();
                var _bookmarkDb = scope.Resolve<IBookmarkRepository>();
                var _packageRowDb = scope.Resolve<IPackageRowRepository>();
                SearchCommand = new DelegateCommand<TextChangedEventArgs>(args => ExecuteSearch(args));

                if (parameters.GetNavigationMode() == NavigationMode.Back) return;
                // A non-null ParentItem means this instance already rendered its content, so
                // nothing is loaded again.
                if (ParentItem != null) return;

                // "parentItem" must hold a PackageRow. Its PackageId, UniqueId, Title and Id are
                // read below without a null check.
                var parentItem = (PackageRow)parameters["parentItem"];
                ParentItem = parentItem;

                // Opening a row from a package other than the profile's current one shows an
                // animated warning banner with that package's organisation and sector names. This
                // happens only when the package is found.
                if (App.UserProfile.CurrentPackageId != parentItem.PackageId)
                {
                    var package = await _packageDb.FindAsync(p => p.PackageId == parentItem.PackageId);
                    if (package != null)
                    {
                        CurrentOrganisationName = package.AppSite.OrganisationName;
                        CurrentSectorName = package.SectorName;
                        BannerColor = (Color)Application.Current.Resources["Warning"];
                        IsBannerAnimating = true;
                    }
                }
                        
                // The bookmark icon state comes from whether a bookmark exists for this row's
                // UniqueId. It is set on the main thread.
                if (await _bookmarkDb.FindAsync(b => b.UniqueId == parentItem.UniqueId) != null)
                {
                    Device.BeginInvokeOnMainThread(() => { IsBookmarked = true; });
                }
                else
                {
           
                    Device.BeginInvokeOnMainThread(() => { IsBookmarked = false; });
                }

                var searchTerm = (string)parameters["searchTerm"];
                // Titles are stored HTML-encoded, so for example "A &amp; B" is shown as "A & B".
                Title = System.Web.HttpUtility.HtmlDecode(parentItem.Title);

                if (parentItem != null)
                {
                    try
                    {
                        // Child rows are the rows whose ParentId equals this row's Id.
                        // ContentHelper combines them with the parent row, the app name, the
                        // organisation code and the optional search term.
                        var rows = (await _packageRowDb.FindAllAsync(p => p.ParentId == parentItem.Id)).ToList();

                        WebContent contentForWebView =
                            ContentHelper.GetContentForApp(rows, parentItem, App.UserProfile.CurrentGuide.AppNameEnum, parentItem.OrganisationShortCode, searchTerm);
                            
                        
                        // NO target="_blank" allowed in App:
                        contentForWebView.GuidelineContent =
                            contentForWebView.GuidelineContent.Replace("target=\"_blank\"", "");
                        
                        // The page is rendered before the image check, so content appears at once.
                        // After a successful download run it is rendered again.
                        SetHtmlSourceForDevice(contentForWebView);
                        
                        //check for images

                        var missingImages = await _fileService.CheckImagesAsync(contentForWebView.GuidelineContent);
                        // Each entry is an image source that CheckImagesAsync found in the
                        // guideline HTML but not on the device.
                        if (missingImages.Any())
                        {

                            var fileDownloadsRepository = scope.Resolve<IFileDownloadRepository>();
                            var fileErrors = new List<string>();
                            var newFileDownloads = new List<FileDownload>();

                            // Only incomplete downloads count as already queued. An image that an
                            // earlier finished download covered can be queued again.
                            var existingFileDownloads = await fileDownloadsRepository.FindAllAsync(t => t.IsComplete == false);

                            foreach (var img in missingImages)
                            {
                                // Matching is on SourceUrl. For example, with missing images a and
                                // b and a pending download for a, only b is scheduled.
                                if (!existingFileDownloads.Any(t => t.SourceUrl == img))
                                {
                                    newFileDownloads.Add(new FileDownload(App.UserProfile.CurrentShortCode, img));
                                }

                            }
                            if (newFileDownloads.Any())
                                await _dl.ScheduleDownloads(newFileDownloads, false);

                            // The immediate download prompt appears only when Connectivity reports
                            // Internet access. Otherwise the user gets an informational alert, and
                            // the scheduled downloads are left to the download manager.
                            if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                var downloadNow = await _pageDialogService.DisplayAlertAsync(AppResources.MissingImagesFound,AppResources.MissingImagesDownload , AppResources.Download, AppResources.Skip);
                                if (downloadNow)
                                {
                                    IsBusy = true;
                                    BusyIndicatorText = AppResources.Downloading + "...";
                                    var http = scope.Resolve<IHttpService>();
                                    // Images are saved under AppDataDirectory/UserImages/<current
                                    // short code>. The HTML base URL points at the app data
                                    // folder, so relative image paths can resolve there.
                                    var userImagesPath = Path.Combine(FileSystem.AppDataDirectory, "UserImages", App.UserProfile.CurrentShortCode);
                                    foreach (var item in missingImages)
                                    {
                                        // A true result is counted as a failure, and that URL is
                                        // added to fileErrors.
                                        var failed = await http.DownloadFileToLocalFolderAsync(item, userImagesPath);
                                        if (failed)
                                            fileErrors.Add(item);
                                    }

                                    IsBusy = false;
                                    Console.WriteLine("File downloads complete");
                                    // Rendering again makes the web view reload, so images saved
                                    // by the loop above can now appear.
                                    SetHtmlSourceForDevice(contentForWebView);

                                    if (fileErrors.Count > 0)
                                    {
                                        // The alert reports failures against the total number of
                                        // missing images. For example, 2 failures out of 5 images
                                        // gives "2/5" followed by the failure text.
                                        await _pageDialogService.DisplayAlertAsync(AppResources.FileDownloadError,$"{fileErrors.Count}/{missingImages.Count} {AppResources.FailedFilesMessage}","OK");
                                        // The failed URLs are recorded as an indented JSON array,
                                        // together with the current package id.
                                        Task.Run(async () => await _recorder.RecordMetric(MetricType.DownloadFileError, ParentItem.UniqueId, null, null, null, $"PackageId:{App.UserProfile.CurrentPackageId}, Files:{JsonConvert.SerializeObject(fileErrors, Formatting.Indented)}")).GetAwaiter().GetResult();
                                    }
                                }
                            }
                            else
                                await _pageDialogService.DisplayAlertAsync(AppResources.MissingImagesFound,AppResources.MissingImagesMessage,"OK");

                        }

                        // Records a page render. Rows flagged IsDrug use a separate metric type,
                        // and the row's UniqueId is passed twice: as the row id and as the detail
                        // text.
                        Task.Run(async () => await _recorder.RecordMetric(ParentItem.IsDrug ? MetricType.RenderPageDrug : MetricType.RenderPage, ParentItem.UniqueId, null, null, null, ParentItem.UniqueId)).GetAwaiter().GetResult();
                        
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }


                IsBusy = false;
                
                
            }
        }
    }
        
    private void SetHtmlSourceForDevice(WebContent contentForWebView)
    {
        switch (Device.RuntimePlatform)
        {
            case Device.iOS:
                WebContentBaseUrl = FileSystem.AppDataDirectory + @"/";
                File.WriteAllText(Path.Combine(WebContentBaseUrl, "temp.html"),
                    (contentForWebView.HeaderContent + contentForWebView.SearchContent +
                     contentForWebView.GuidelineContent + contentForWebView.FooterContent), System.Text.Encoding.UTF8);
                UrlSource = new UrlWebViewSource();
                var tempFile = Path.Combine(WebContentBaseUrl, "temp.html");
                // The web view loads the file's path directly. ExecuteLinkClickedCommand lets any
                // URL containing "temp.html" through for this reason.
                UrlSource.Url = tempFile;
                CommonSource = UrlSource;
                break;
            case Device.Android:
                WebContentBaseUrl = "file://" + FileSystem.AppDataDirectory + @"/";
                // The BaseUrl lets relative paths in the HTML, such as downloaded user images,
                // resolve against the app data folder.
                HtmlSource = new HtmlWebViewSource
                {
                    Html = contentForWebView.HeaderContent + contentForWebView.SearchContent +
                           contentForWebView.GuidelineContent + contentForWebView.FooterContent,
                    BaseUrl = WebContentBaseUrl
                };
                CommonSource = HtmlSource;
                break;
            default:
                throw new NotImplementedException("Platform not supported");
        }
    }

    /// <summary>
    /// A name that matches none of the cases does nothing, but the radial menu still closes once
    /// the chosen action finishes.
    /// </summary>
    private async void ExecuteToobarCommand(string name)
    {
        switch (name)
        {
            case "Bookmark":
                await SaveBookmark();
                break;
            case "Note":
                await EditNote();
                break;
            case "Share":
                await ShareGuidance();
                break;
            case "Feedback":
                await CreateFeedback();
                break;
            case "Like":
                await LikeGuidance();
                break;
        }
        IsRadialMenuOpen = false;
    }

    /// <summary>
    /// The metric call is blocked on until it finishes, and the "Liked" toast is shown after it.
    /// </summary>
    private async Task LikeGuidance()
    {
        Task.Run(async () => await _recorder.RecordMetric(MetricType.LikeGuidance, ParentItem.UniqueId, null, null, null, ParentItem.UniqueId)).GetAwaiter().GetResult();
        
        await Device.InvokeOnMainThreadAsync(() => { ToastHelper.SendMessage("Liked"); });
    }

    /// <summary>
    /// Content from a secure guide cannot be shared, and the user gets a warning toast instead.
    /// Otherwise a share link is built from the viewer URL, the current guide id and the row id.
    /// For guide 12 and row "abc", it ends in "12#content,abc".
    /// </summary>
    private async Task ShareGuidance()
    {
        if (!ParentItem.Package.IsSecureGuide)
        {
            Task.Run(async () => await _recorder.RecordMetric(MetricType.ShareGuidance, ParentItem.UniqueId, null, null, null, ParentItem.UniqueId)).GetAwaiter().GetResult();
            
            var request = new ShareTextRequest
            {
                Title = "Share guidance",
                Uri = $"{Helpers.Constants.EnvironmentViewerUrl}{App.UserProfile.CurrentGuideId}#content,{ParentItem.UniqueId}"
            };
            await Share.RequestAsync(request);
        }
        else
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                ToastHelper.SendWarning("Cannot share secure guide content");
            });
        }
    }
    
    /// <summary>
    /// The note is looked up by the row's UniqueId and passed to EditNotePage as it is, which may
    /// be null when no note exists yet, together with ParentItem.
    /// </summary>
    private async Task EditNote()
    {
        using (var scope = ContainerLocator.Container.CreateScope())
        {
            var _noteDb = scope.Resolve<INoteRepository>();
            var navigationParams = new NavigationParameters();
            var note = await _noteDb.FindAsync(n => n.UniqueId == ParentItem.UniqueId);
            navigationParams.Add("note", note);
            navigationParams.Add("parentItem", ParentItem);
            await NavigationService.NavigateAsync("EditNotePage", navigationParams).ConfigureAwait(false);
        }
    }


    /// <summary>
    /// FeedbackPage receives both the UniqueId and the full row.
    /// </summary>
    private async Task CreateFeedback()
    {
        var navigationParams = new NavigationParameters();
        navigationParams.Add("UniqueId", ParentItem.UniqueId);
        navigationParams.Add("PackageRow", ParentItem);
        await NavigationService.NavigateAsync("FeedbackPage", navigationParams).ConfigureAwait(false);
    }

    /// <summary>
    /// IsBookmarked is flipped first, and the new value decides what is stored. True adds or
    /// updates a bookmark keyed by UniqueId. False deletes the existing bookmark if one is found.
    /// Both paths then broadcast "BookmarkUpdated" and push a profile update through the profile
    /// service.
    /// </summary>
    private async Task SaveBookmark()
    {
        using (var scope = ContainerLocator.Container.CreateScope())
        {
            var _bookmarkDb = scope.Resolve<IBookmarkRepository>();
            IsBookmarked = !IsBookmarked;
            if (IsBookmarked)
            {
                await _bookmarkDb.AddOrUpdateAsync(new Bookmark()
                    { UniqueId = ParentItem.UniqueId, GuideId = ParentItem.GuideId, Created = DateTime.UtcNow, Title = ParentItem.Title }, ParentItem.UniqueId);
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendMessage("Bookmark created");
                });
          
                
            }
            else
            {
                var bookmark = await _bookmarkDb.FindAsync(b => b.UniqueId == ParentItem.UniqueId);
                if (bookmark != null)
                {
                    await _bookmarkDb.DeleteAsync(bookmark);
                    await Device.InvokeOnMainThreadAsync(() => { ToastHelper.SendMessage("Bookmark removed"); });
                }
            }
        }
        // Sent after the scope is disposed, whether a bookmark was added or removed. Other
        // listeners can then refresh their bookmark lists.
        MessagingCenter.Send<ContentWebViewPageViewModel>(this, "BookmarkUpdated");
        await _profileService.UpdateCognitoProfile(true, false);
    }

    #region -- Private helpers --
    private async void ExecuteLinkClickedCommand(WebNavigatingEventArgs e)
    {
        string[] filetypes = { ".pdf", ".docx", ".rtf",".doc", ".xls" };

        if (e == null)
            return;

        using (var scope = ContainerLocator.Container.CreateScope())
        {
            var _packageRowDb = scope.Resolve<IPackageRowRepository>();
            var _packageDb = scope.Resolve<IPackageRepository>();
            // Returning here without setting Cancel lets the web view carry on with this
            // navigation.
            if (e.Url == null || e.Url.EndsWith(Constants.GetAppDomainName + "/files/", StringComparison.OrdinalIgnoreCase)) return;
            if (e.Url.Contains("gl://"))
            {
                // Set before any await, so it is already in place when control first returns to
                // the web view's caller.
                e.Cancel = true;
                string linkUniqueId = e.Url.Remove(0, 5).Replace(".html", "");
                var row = await _packageRowDb.FindAsync(p => p.UniqueId == linkUniqueId);
                if (row != null)
                {
                    var package = await _packageDb.GetAsync(row.PackageId);
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("parentItem", row);

                
                
                    // A linked row in a secure guide that is still locked opens SecureGuidePage
                    // with the package, site and row ids, not the content itself. Navigation
                    // failures are logged and reported to App Center.
                    if (package.IsSecureGuide && !package.IsUnlocked)
                    {
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            var np = new NavigationParameters();
                            np.Add("packageId", package.PackageId);
                            np.Add("siteId", package.AppSite.Id);
                            np.Add("uniqueId", linkUniqueId);
                            var res = await NavigationService.NavigateAsync("SecureGuidePage", np);
                            if (!res.Success)
                            {
                                Logger.Debug($"Nav Error - ContentWebView -> SecureGuidePinPage: {res.Exception}");
                                Crashes.TrackError(res.Exception,
                                    new Dictionary<string, string>()
                                    {
                                        { "Navigation Exception", "SecureGuidePage from ContentWebView" }
                                    });

                            }
                        });
                        
                        return;
                    }
                    
                    // Rows below level 50 open as a list page, and rows at level 50 or above open
                    // as another web view page. For example, level 20 goes to ContentListPage and
                    // level 50 goes to ContentWebViewPage.
                    if (row.Level < 50)
                        await NavigationService.NavigateAsync("ContentListPage", navigationParams, false, false).ConfigureAwait(false);
                    else
                        await NavigationService.NavigateAsync("ContentWebViewPage", navigationParams, false, false).ConfigureAwait(false);
                    return;

                
                }
                
                // Reached only when no row has the linked UniqueId. The navigation stays
                // cancelled, and an error toast is shown.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ToastHelper.SendError("Content Unavailable, please notify guide author.");
                });
                return;



            }

            if (e.Url.Contains("dl://"))
            {
                e.Cancel = true;
                string linkUniqueId = e.Url.Remove(0, 5).Replace(".html", "");
                var row = await _packageRowDb.FindAsync(p => p.UniqueId == linkUniqueId).ConfigureAwait(true);
                if (row != null)
                {

                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("parentItem", row);
                    if (row.Level < 50)
                        await NavigationService.NavigateAsync("ContentListPage", navigationParams, false, false).ConfigureAwait(false);
                    else
                        await NavigationService.NavigateAsync("ContentWebViewPage", navigationParams, false, false).ConfigureAwait(false);


                    return;
                }

            }
            else if (filetypes.Any(s => e.Url.Contains(s)))
            {
                // Extensions are matched anywhere in the URL, so ".doc" also matches ".docx". On
                // iOS nothing is cancelled, so the web view opens the file itself. On Android a
                // PDF opens through the Google Docs viewer URL and other files go to the Launcher.
                // Any other platform just cancels.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        break;

                    case Device.Android:

                        if (e.Url.Contains(".pdf"))
                        {
                            await Launcher.OpenAsync(new Uri("http://docs.google.com/gview?embedded=true&url=" + e.Url)).ConfigureAwait(false);
                        }
                        else
                        {
                            await Launcher.OpenAsync(new Uri(e.Url));
                        }

                        e.Cancel = true;
                        break;

                    default:
                        e.Cancel = true;
                        break;
                }
            }
            else if (e.Url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                // The mailto URL is turned into a composed email, and the web view does not follow
                // it.
                await SendEmail(e.Url);
                e.Cancel = true;
            }
            else
            {
                // The iOS page's own temp.html file is let through so the web view can load it.
                // Any other URL that reaches this point is cancelled.
                if (!e.Url.Contains("temp.html"))
                {
                    // Only absolute http or https URLs open in the system browser. Everything else
                    // gets a "Link cannot be opened" toast.
                    if (Uri.TryCreate(e.Url, UriKind.Absolute, out var uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        // It's a web link, handle it with the default web browser
                        e.Cancel = true;
                        await Browser.OpenAsync(new Uri(e.Url)).ConfigureAwait(false);
                    }
                    else
                    {
                        // It's not a valid web link, inform the user
                        e.Cancel = true; 
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            ToastHelper.SendError("Link cannot be opened");
                        });
                    }
                }

            }


        }



    }

    public async Task SendEmail(string url)
    {
        var containsSubject = url.Contains("?");
        var mailTo = (containsSubject ? url.Split('?')[0] : url).Remove(0, 7);
        var parameters = containsSubject ? HttpUtility.ParseQueryString(url.Split('?')[1]) : new System.Collections.Specialized.NameValueCollection();
        var subject = parameters["subject"];
        var body = parameters["body"];
        var cc = parameters["cc"];
        var bcc = parameters["bcc"];

        try
        {
            var message = new EmailMessage
            {
                Subject = subject ?? "",
                Body = body ?? "",
                To = new List<string>() { mailTo },
                Cc = cc == null ? new List<string>() : new List<string>() { cc },
                Bcc = bcc == null ? new List<string>() : new List<string>() { bcc },
            };
            // A device without email support raises FeatureNotSupportedException, which is
            // ignored. Any other failure is tracked in App Center with a short message.
            await Xamarin.Essentials.Email.ComposeAsync(message);
        }
        catch (Xamarin.Essentials.FeatureNotSupportedException)
        {
            // Email is not supported on this device
            // ignore this issue for neat logs
        }
        catch (Exception ex)
        {
            // Some other exception occurred
            var attributes = new Dictionary<string, string>();
            attributes.Add("message", "Error composing email from mailto link");
            Crashes.TrackError(ex, attributes);
        }
    }
    #endregion

    #region --Search-

    /// <summary>
    /// With no search text, focusing the box shows the shared App.SearchList, whose first group
    /// holds the recent searches.
    /// </summary>
    private void ExecuteSearchFocusedCommand()
    {
        if (string.IsNullOrEmpty(SearchText))
        {
            SearchItems = App.SearchList;
        }
        IsSearchListVisible = true;
    }

    /// <summary>
    /// The list is hidden on unfocus only when the box is empty, so typed results stay visible
    /// after focus leaves.
    /// </summary>
    private void ExecuteSearchUnfocusedCommand()
    {
        if (string.IsNullOrEmpty(SearchText))
        {
            IsSearchListVisible = false;
        }
    }


        
    /// <summary>
    /// Navigates first, then records the tap and refreshes history. The search term is passed on
    /// only when it is non-empty, so the target page receives it as "searchTerm".
    /// </summary>
    private async Task ExecuteItemTappedCommand()
    {
        if (SearchSelectedItem == null)
            return;
        var navigationParams = new NavigationParameters();
        navigationParams.Add("parentItem", SearchSelectedItem);
        if (SearchText != "")
            navigationParams.Add("searchTerm", SearchText);
        if (SearchSelectedItem.Level < 50)
            await NavigationService.NavigateAsync("ContentListPage", navigationParams, false, false);
        else
            await NavigationService.NavigateAsync("ContentWebViewPage", navigationParams, false, false);


        // Each tap is stored with the term, the row's ids and title, and the user's guid.
        // UpdateSearchHistoryList later counts these records.
        using (var scope = ContainerLocator.Container.CreateScope())
        {
            var _searchResultDb = scope.Resolve<ISearchResultRepository>();
            var res = new SearchResult()
            {
                DateTime = DateTime.UtcNow,
                TappedRowUniqueId = SearchSelectedItem.UniqueId,
                SearchTerm = SearchText,
                TappedRowId = SearchSelectedItem.Id,
                TappedRowTitle = SearchSelectedItem.Title,
                UserProfileGuid = App.UserProfile.UserGuid
            };
            await _searchResultDb.AddAsync(res);

        }
        // This is async void and is not awaited, so the history list may still be rebuilding when
        // the metric below is recorded.
        UpdateSearchHistoryList();
        Task.Run(async () => await _recorder.RecordMetric(MetricType.SelectSearchResult, null, null, null, null, SearchText + "," + SearchSelectedItem.Title)).GetAwaiter().GetResult();
        // Clearing the selection lets the same result be tapped again and fire the command again.
        SearchSelectedItem = null;
    }

    /// <summary>
    /// Null arguments are ignored. A cleared box restores the history list, and hides it only when
    /// the previous text was longer than one character.
    /// </summary>
    private void ExecuteSearch(TextChangedEventArgs args)
    {
        if (args?.NewTextValue == null || args?.OldTextValue == null)
            return;

        if (string.IsNullOrEmpty(args.NewTextValue))
        {
            if (args.OldTextValue.Length > 1)
            {
                Device.BeginInvokeOnMainThread(() => { IsSearchListVisible = false; });
            }
            Device.BeginInvokeOnMainThread(() => { SearchItems = App.SearchList; });
            return;

        }

        // One or two characters start no search. Three or more replace the throttle source,
        // cancelling any pending search, and wait 250 ms on the new token. The continuation runs
        // PerformSearch on the calling context only if that delay finished. For example, quickly
        // typing "ast" then "asth" searches only "asth".
        if (args.NewTextValue.Length <= 2)
            return;

        // Cancel previous source token
        Interlocked.Exchange(ref _throttleCts, new CancellationTokenSource()).Cancel();

        // Throttle with 250ms delay
        Task.Delay(TimeSpan.FromMilliseconds(250), _throttleCts.Token)
            .ContinueWith(a => PerformSearch(args.NewTextValue),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// The lowercased term is searched within the current package. Rows from the user's
    /// organisation are capped at 30 and other organisations at 20, each in its own headed group.
    /// When nothing matches, SearchItems keeps its previous value, but the metric is still
    /// recorded.
    /// </summary>
    private async void PerformSearch(string searchTerm)
    {
        using (var scope = ContainerLocator.Container.CreateScope())
        {
            var _packageRowDb = scope.Resolve<IPackageRowRepository>();
            // After ConfigureAwait(false) the rest of this method may run off the UI thread, so
            // the SearchItems assignment below is handed to the main thread.
            var res = (await _packageRowDb.SearchAsync(searchTerm.ToLower(), App.UserProfile.CurrentPackageId)
                .ConfigureAwait(false)).ToList();

            if (res.Count > 0)
            {
                var organisationContent =
                    res.Where(i => i.OrganisationShortCode == App.UserProfile.CurrentShortCode).ToList()
                        .ToFormattedPackageRows(searchTerm);
                var generalContent = res.Where(i => i.OrganisationShortCode != App.UserProfile.CurrentShortCode)
                    .ToList().ToFormattedPackageRows(searchTerm);

                // The heading is the current guide site's organisation name, so results from the
                // user's own organisation are listed under it.
                var organisationResults = new PackageRowList();
                organisationResults.AddRange(organisationContent.Take(30));
                organisationResults.Heading = App.UserProfile.CurrentGuideSite.OrganisationName;
                var otherResults = new PackageRowList();
                otherResults.AddRange(generalContent.Take(20));
                otherResults.Heading = "Other Organisations";

                var searchResults = new List<PackageRowList> { organisationResults, otherResults };
                Device.BeginInvokeOnMainThread(() => SearchItems = searchResults);
            }

            Task.Run(async () => await _recorder.RecordMetric(MetricType.SearchTriggered, null, null, null, null, searchTerm)).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Groups this user's stored taps by row UniqueId and keeps the ten rows tapped most often. It
    /// then reloads those rows by Id. The count only decides which rows qualify; the final order is
    /// whatever FindAllAsync returns. Only top-level rows with no GuidelineUrl in the current
    /// package are kept.
    /// </summary>
    private async void UpdateSearchHistoryList()
    {
        using (var scope = ContainerLocator.Container.CreateScope())
        {
            var _searchDb = scope.Resolve<ISearchResultRepository>();
            var _packageRowDb = scope.Resolve<IPackageRowRepository>();
            var results = await _searchDb.FindAllAsync(s => s.UserProfileGuid == App.UserProfile.UserGuid);

            var groupResult = results
                .GroupBy(g => g.TappedRowUniqueId)
                .Select(o => new { Total = o.Count(), Result = o.FirstOrDefault() })
                .OrderByDescending(p => p.Total)
                .Take(10).ToList();

            // With no stored taps, App.SearchList is left exactly as it was.
            if (groupResult.Any())
            {
                var searchHistoryItems =
                    (await _packageRowDb.FindAllAsync(p => groupResult.Select(r => r.Result.TappedRowId).Contains(p.Id)))
                    .ToList();
                // Index 0 of App.SearchList is the history group, which is cleared and refilled in
                // place; it is created when no recent search has been kept yet.
                App.SearchList ??= new List<PackageRowList> { new PackageRowList { Heading = "Recent Searches" } };
                App.SearchList[0].Clear();
                // Rows from other packages, rows with a parent, and rows with a GuidelineUrl are
                // dropped here, even if they were among the ten most-tapped.
                var parentItems = searchHistoryItems.Where(i =>
                        i.GuidelineUrl == null && i.ParentId == null && i.Package.PackageId == App.UserProfile.CurrentPackageId)
                    .ToList().ToFormattedPackageRows();
                App.SearchList[0].AddRange(parentItems);
            }
        }
    }
    #endregion

    /// <summary>
    /// Drops the search command that OnNavigatedTo created, so the page's bindings no longer hold
    /// ExecuteSearch.
    /// </summary>
    public override void Destroy()
    {
        SearchCommand = null;
    }
}
