/*
 * Entity Framework Core context for the app's local SQLite database, whose file path comes from
 * the constructor and is only read when EF calls OnConfiguring on first use. Each DbSet exposes
 * one table of reference data, packages, bookmarks, notes, metrics and similar records. Creation
 * and disposal are logged with EF's per-instance ContextId, so log lines from overlapping contexts
 * can be told apart. DetachAllEntities lets a long-lived instance drop its tracked state, and a
 * design-time factory gives EF tooling a context without the running app.
 */
using System.Linq;
using System.Linq.Expressions;
using CombinedApp.ApiClient;
using CombinedApp.DAL.Entities;
using CombinedApp.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NLog;

namespace CombinedApp.DAL
{
    public class DataContext : DbContext
    {
        private readonly string _databasePath;
        
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Parameterless form used by app code; it takes whatever path App.DatabasePath holds when
        /// the context is constructed.
        /// </summary>
        public DataContext() : this(App.DatabasePath)
        {

        }
        
        public DataContext(string databasePath)
        {
            _databasePath = databasePath;

            Logger.Info($"DataContext {ContextId.InstanceId} created with path {_databasePath}");
        }

        public override void Dispose()
        {
            Logger.Info($"DataContext {ContextId.InstanceId} DISPOSED");
            base.Dispose();
        }

        /// <summary>
        /// Detaches every tracked entity so later queries read fresh rows and SaveChanges no longer
        /// sees pending edits. The entries are copied with ToList first, because changing State
        /// alters the tracker's entry set while it is being enumerated.
        /// </summary>
        public void DetachAllEntities()
        {
            foreach (var entityEntry in ChangeTracker.Entries().ToList())
            {
                entityEntry.State = EntityState.Detached;
            }
        }
        
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.EnableSensitiveDataLogging(true);
            optionsBuilder.UseSqlite($"Filename={_databasePath}");
        }

        /// <summary>
        /// EF Core builds the model once per context type and caches it, so changes here apply to
        /// every instance.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Bookmarks and notes are looked up by the UniqueId of the page they belong to.
            modelBuilder.Entity<Bookmark>().HasKey(b => b.UniqueId);
            modelBuilder.Entity<Note>().HasKey(n => n.UniqueId);
            // Metric attributes are kept as one JSON text column.
            modelBuilder.Entity<MetricModel>().Property(m => m.AttributeValues).HasConversion(
                v => Newtonsoft.Json.JsonConvert.SerializeObject(v),
                v => Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(v));
        }
        
        public virtual DbSet<Grade> Grades { get; set; }
        
        public virtual DbSet<PracticeArea> PracticeAreas { get; set; }
        
        public virtual DbSet<Profession> Professions { get; set; }
        
        public virtual DbSet<Calculator> Calculators { get; set; }
        
        public virtual DbSet<PackageModel> Packages { get; set; }
        
        public virtual DbSet<EventMessage> Events { get; set; }
        
        public virtual DbSet<PackageRow> PackageRows { get; set; }
        
        public virtual DbSet<SearchResult> SearchResults { get; set; }
        
        public virtual DbSet<AppSiteModel> AppSites { get; set; }
        
        public virtual DbSet<Bookmark> Bookmarks { get; set; }
        
        public virtual DbSet<Note> Notes { get; set; }
        
        public virtual DbSet<MetricModel> Metrics { get; set; }
        
        public virtual DbSet<ActiveSiteModel> ActiveSites { get; set; }
        
        public virtual DbSet<FileDownload> FileDownloads { get; set; }
        
        /// <summary>
        /// By EF Core convention a DbSet's property name, here Institutiona, is the default table
        /// name, so renaming the property changes the mapped table unless the entity configures its
        /// own name.
        /// </summary>
        public virtual DbSet<Organisation> Institutiona { get; set; }
        
        public virtual DbSet<LevelOfCare> LevelsOfCare { get; set; }
        
        public virtual DbSet<RegionDetail> Delegations { get; set; }

        public virtual DbSet<ProfileType> ProfileTypes { get; set; }
        
        public virtual DbSet<Category> Categories { get; set; }

        public virtual DbSet<CategoryServiceType> CategoryServiceTypes { get; set; }

        public virtual DbSet<CategorySpeciality> CategorySpecialities { get; set; }
        
        public virtual DbSet<AgeRange> AgeRanges { get; set; }
        
        public virtual DbSet<Gender> Genders { get; set; }
    }
    
    /// <summary>
    /// EF Core tools, such as migrations, discover this factory and use it instead of the app's
    /// constructors.
    /// </summary>
    public class DesignTimeDbContextFactory : Microsoft.EntityFrameworkCore.Design.IDesignTimeDbContextFactory<DataContext>
    {
        public DataContext CreateDbContext(string[] args)
        {
            //for creating migrations in local development only 
            return new DataContext($"{System.IO.Directory.GetCurrentDirectory()}\\Config.db");
        }
    }
}
