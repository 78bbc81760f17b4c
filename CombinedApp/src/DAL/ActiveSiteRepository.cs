/*
 * Repository for ActiveSiteModel rows that keeps the inherited generic operations but overrides
 * the all-rows read so each row arrives with its Guides loaded.
 */
using CombinedApp.ApiClient;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CombinedApp.DAL
{
	public class ActiveSiteRepository : GenericRepository<ActiveSiteModel>, IActiveSiteRepository
	{
		public ActiveSiteRepository(DataContext dataContext) : base(dataContext)
		{
		}

		public override async Task<ICollection<ActiveSiteModel>> GetAllAsync()
		{
			Logger.Info("GetAllAsync ActiveSite");

			return await dbset.Include(a => a.Guides).ToListAsync();
		}
	}
}
