namespace CombinedApp.Models
{
    /// <summary>
    /// The pieces of one page shown in the web view; they are joined in order header, search,
    /// guideline, footer.
    /// </summary>
    public class WebContent
    {
        public string HeaderContent { get; set; }
        public string SearchContent { get; set; }
        public string GuidelineContent { get; set; }
        public string FooterContent { get; set; }
    }
}
