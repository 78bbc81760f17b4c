using CombinedApp.DAL.Entities;

namespace CombinedApp.DAL;

/// <summary>
/// Stores the search results the user tapped.
/// </summary>
public interface ISearchResultRepository : IGenericRepository<SearchResult>
{
	/// <summary>
	/// The current profile's taps grouped by tapped row, newest first within each group.
	/// </summary>
	Task<IEnumerable<IGrouping<string, SearchResult>>> GetSearchHistoryAsync();

	/// <summary>
	/// The current profile's taps from the last given number of days, newest first.
	/// </summary>
	Task<IEnumerable<SearchResult>> GetRecentSearchAsync(int days);
}
