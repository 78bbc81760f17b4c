/*
 * Adds a text search over package rows, scoped to a package id, with an optional result limit.
 */
using CombinedApp.Models;

namespace CombinedApp.DAL;

public interface IPackageRowRepository : IGenericRepository<PackageRow>
{
	Task<IEnumerable<PackageRow>> SearchAsync(string searchTerm, int currentPackageId, int? limit = null);
}
