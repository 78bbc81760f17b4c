using System.Linq.Expressions;
using CombinedApp.DAL.Entities;
using Microsoft.EntityFrameworkCore.Query.Internal;

namespace CombinedApp.DAL
{
    /// <summary>
    /// Adds no members, so every operation comes from the generic repository.
    /// </summary>
    public class SearchResultRepository : GenericRepository<SearchResult>, ISearchResultRepository
    {
        public SearchResultRepository(DataContext dataContext) : base(dataContext)
        { }
    }
}
