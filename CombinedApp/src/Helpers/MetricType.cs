/*
 * Lists metric event codes with explicit, non-sequential numbers, followed by aliases that reuse
 * them. For example, Search and SearchTriggered both equal SearchTerm, 125. Because several names
 * share one value, ToString on such a value may return any of those names.
 */
namespace CombinedApp.Helpers;

public enum MetricType
{
    GuidelineView = 111,
    OpenGuide = 102,
    ApplicationStart = 103,
    GuideDownload = 104,
    CalculatorAccess = 175,
    LogicalDrugPageHit = 115,
    SearchTerm = 125,
    SearchComplete = 1001,
    SharePage = 137,
    FeedbackOnPage = 141,
    LikeGuideline = 142,
    NotificationLaunch = 1010,
    ApplicationResume = 1003,
    ZipFileDidFinish = 1004,
    ZipFileMissing = 1005,
    ZipFileRetry = 1006,
    ZipFileComplete = 1007,
    ZipFileFailed = 1008,
    FileFailedToDownload = 1009,
    // Names the view models use for the codes above (same persisted values).
    Feedback = FeedbackOnPage,
    Calculator_View = CalculatorAccess,
    RenderPage = GuidelineView,
    RenderPageDrug = LogicalDrugPageHit,
    LikeGuidance = LikeGuideline,
    ShareGuidance = SharePage,
    DownloadFileError = FileFailedToDownload,
    SelectSearchResult = SearchComplete,
    SearchTriggered = SearchTerm,
    /// <summary>
    /// PackageRow, SelectSearchResult and SearchComplete are all 1001, so they cannot be told apart
    /// once cast to a number.
    /// </summary>
    PackageRow = SearchComplete,
    Search = SearchTerm
}
