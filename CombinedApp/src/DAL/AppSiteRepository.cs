/*
 * Repository for AppSiteModel rows whose single-row, filtered and all-rows reads each eager-load
 * the Packages collection, so callers can use a site's packages without a second query. The
 * remaining operations come unchanged from the generic base.
 */
using CombinedApp.ApiClient;
using CombinedApp.DAL.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace CombinedApp.DAL
{
	public class AppSiteRepository : GenericRepository<AppSiteModel>, IAppSiteRepository
	{

		public AppSiteRepository(DataContext dataContext) : base(dataContext)
		{
		}

		public override async Task<AppSiteModel> GetAsync(int id)
		{
			Logger.Info("GetAsync AppSite");
			// Returns null when no row matches the id, as FirstOrDefaultAsync does.
			return await dbset.Include(ds => ds.Packages).FirstOrDefaultAsync(a => a.Id == id);
		}
		public async Task<ICollection<AppSiteModel>> FindAllAsync(Expression<Func<AppSiteModel, bool>> match)
		{
			Logger.Info("FindAllAsync AppSite");

			// The filter is applied before the include and becomes part of the database query, so
			// the match expression must be one EF Core can translate.
			return await dbset.Where(match).Include(a => a.Packages).ToListAsync();
		}
		public override async Task<ICollection<AppSiteModel>> GetAllAsync()
		{
			Logger.Info("GetAllAsync AppSite");

			return await dbset.Include(ds => ds.Packages).ToListAsync();
		}


	}
}
