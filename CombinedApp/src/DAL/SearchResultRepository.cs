/*
 * Reads the current profile's search history through the generic repository's dbset, filtering on
 * App.UserProfile.UserGuid, so that profile must be set before either read is called.
 */
using System.Linq.Expressions;
using CombinedApp.DAL.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query.Internal;

namespace CombinedApp.DAL
{
    /// <summary>
    /// Adds the search history reads of the current profile; every other operation comes from the
    /// generic repository.
    /// </summary>
    public class SearchResultRepository : GenericRepository<SearchResult>, ISearchResultRepository
    {
        public SearchResultRepository(DataContext dataContext) : base(dataContext)
        { }

        public async Task<IEnumerable<IGrouping<string, SearchResult>>> GetSearchHistoryAsync()
        {
            Logger.Info("GetSearchHistoryAsync SearchResult");
            // Rows are sorted newest first before grouping, and LINQ GroupBy keeps source order,
            // so groups come in order of their newest tap, each group newest first.
            var results = await dbset.Where(s => s.UserProfileGuid == App.UserProfile.UserGuid)
                .OrderByDescending(s => s.DateTime).ToListAsync();
            return results.GroupBy(s => s.TappedRowUniqueId).ToList();
        }

        public async Task<IEnumerable<SearchResult>> GetRecentSearchAsync(int days)
        {
            Logger.Info("GetRecentSearchAsync SearchResult");
            // With days 7, only rows stamped at or after seven days before the current UTC time
            // are kept.
            var since = DateTime.UtcNow.AddDays(-days);
            return await dbset.Where(s => s.UserProfileGuid == App.UserProfile.UserGuid && s.DateTime >= since)
                .OrderByDescending(s => s.DateTime).ToListAsync();
        }
    }
}
