using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CombinedApp.Helpers;
using CombinedApp.Models;
using Microsoft.EntityFrameworkCore;

namespace CombinedApp.DAL
{
	/// <summary>
	/// Package rows are read with their Package attached, because callers read Package.SectorName
	/// and Package.IsSecureGuide from the rows they get.
	/// </summary>
	public class PackageRowRepository : GenericRepository<PackageRow>, IPackageRowRepository
	{
		public PackageRowRepository(DataContext dataContext) : base(dataContext)
		{
		}

		public override async Task<PackageRow> FindAsync(Expression<Func<PackageRow, bool>> match)
		{
			Logger.Info("FindAsync PackageRow");
			return await dbset.Include(p => p.Package).SingleOrDefaultAsync(match);
		}

		public override async Task<ICollection<PackageRow>> FindAllAsync(Expression<Func<PackageRow, bool>> match, int? limit = null)
		{
			Logger.Info("FindAllAsync PackageRow");
			var query = dbset.Include(p => p.Package).Where(match);
			if (limit != null)
				return await query.Take(limit.Value).ToListAsync();
			return await query.ToListAsync();
		}

		/// <summary>
		/// searchTerm is expected in lower case. Rows whose title or content holds it are ranked by
		/// weight: a title match counts Constants.TitleWeight, a content match ContentWeight, and a
		/// row of the current package CurrentPackageWeight; equal scores are ordered by title.
		/// </summary>
		public async Task<IEnumerable<PackageRow>> SearchAsync(string searchTerm, int currentPackageId, int? limit = null)
		{
			Logger.Info("SearchAsync PackageRow");
			var query = dbset.Include(p => p.Package)
				.Where(p => p.Title.ToLower().Contains(searchTerm) || p.ContentHtml.ToLower().Contains(searchTerm))
				.OrderByDescending(p => (p.Title.ToLower().Contains(searchTerm) ? Constants.TitleWeight : 0)
					+ (p.ContentHtml.ToLower().Contains(searchTerm) ? Constants.ContentWeight : 0)
					+ (p.PackageId == currentPackageId ? Constants.CurrentPackageWeight : 0))
				.ThenBy(p => p.Title);
			if (limit != null)
				return await query.Take(limit.Value).ToListAsync();
			return await query.ToListAsync();
		}
	}
}
