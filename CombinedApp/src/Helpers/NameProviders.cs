namespace CombinedApp.Helpers
{
    /// <summary>
    /// Display text formats for generated list entries.
    /// </summary>
    public static class NameProviders
    {
        public static class RecentSearchProvider
        {
            /// <summary>
            /// {0} is the search term, {1} the title of the row that was opened.
            /// </summary>
            public static string TextFormat = "\"{0}\" in {1}";
        }
    }
}
