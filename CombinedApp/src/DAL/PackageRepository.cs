/*
 * Reads and writes package records through an Entity Framework Core set, loading each package's
 * AppSite along with it on every single-item and list read. The update overrides run the base
 * write and then re-read the package by its PackageId, so callers get it back with AppSite loaded.
 * Guide lookups match on GuideId, and marking a guide saves at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CombinedApp.ApiClient;

namespace CombinedApp.DAL
{
    public class PackageRepository : GenericRepository<PackageModel>, IPackageRepository
    {
        public PackageRepository(DataContext dataContext)
            : base(dataContext)
        {
        }

        /// <summary>
        /// Counts only packages with both flags true.
        /// </summary>
        public async Task<int> GetCountOfActiveDownloaded()
            => await dbset.CountAsync(p => p.IsActive && p.IsDownloaded);

        public override async Task<PackageModel> UpdateAsync(PackageModel t, object key)
        {
            Logger.Info("UpdateAsync Package");

            // The base result is discarded and the package is re-read by t.PackageId, not by key,
            // so t must carry its id.
            await base.UpdateAsync(t, key);

            return await GetAsync(t.PackageId);
        }

        public override async Task<PackageModel> AddOrUpdateAsync(PackageModel t, object key)
        {
            Logger.Info("AddOrUpdateAsync Package");

            await base.AddOrUpdateAsync(t, key);
            return await GetAsync(t.PackageId);
        }

        public override PackageModel Get(int id)
        {
            Logger.Info("Get Package");

            // Returns null when no package has this id.
            return dbset.Include(ds => ds.AppSite).FirstOrDefault(a => a.PackageId == id);
        }

        public override async Task<PackageModel> GetAsync(int id)
        {
            Logger.Info("GetAsync Package");

            return await dbset.Include(ds => ds.AppSite).FirstOrDefaultAsync(a => a.PackageId == id);
        }

        public override async Task<ICollection<PackageModel>> GetAllAsync()
        {
            Logger.Info("GetAllAsync Package");

            return await dbset.Include(ds => ds.AppSite).ToListAsync();
        }

        public override async Task<PackageModel> FindAsync(System.Linq.Expressions.Expression<Func<PackageModel, bool>> match)
        {
            Logger.Info("FindAsync Package");

            // Throws if the predicate matches more than one package and returns null if it matches
            // none.
            return await dbset.Include(ds => ds.AppSite).SingleOrDefaultAsync(match);
        }

        public async Task<bool> GuideExists(int guideId)
        {
            return await dbset.AnyAsync(g => g.GuideId == guideId);
        }

        public async Task<bool> SetDownloadedAndActive(int guideId, bool isActive)
        {
            // Matches on the GuideId column, like GuideExists (the key is PackageId).
            PackageModel guide = await dbset.FirstOrDefaultAsync(g => g.GuideId == guideId);
            // An unknown guide returns false and saves nothing.
            if (guide == null)
            {
                return false;
            }

            // IsDownloaded is set true whatever isActive is, so isActive false still marks the
            // package downloaded.
            guide.IsDownloaded = true;
            guide.IsActive = isActive;
            await Db.SaveChangesAsync();

            return true;
        }
    }
}
