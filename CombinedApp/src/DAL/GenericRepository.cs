/*
 * Wraps one EF Core DataContext in a generic repository for entity type T, offering sync and async
 * query, add, update, delete, count and save operations. The add, update and delete methods each
 * call SaveChanges or SaveChangesAsync themselves, so every such call commits at once. Save and
 * SaveAsync flush whatever else the context is tracking. GetAll, FindBy and GetAllIncluding return
 * deferred IQueryable results that run only when enumerated, against the same context. Failures
 * are mostly printed to the console and rethrown, but GetAsync returns null, and AddRangeAsync and
 * UpdateRange return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CombinedApp.DAL;
using Microsoft.EntityFrameworkCore;
using NLog;

namespace CombinedApp.DAL
{
    /// <summary>
    /// An instance works against the single DataContext passed to its constructor, and Dispose
    /// disposes that context even though the caller created it.
    /// </summary>
    public class GenericRepository<T>  : IGenericRepository<T> where T : class
    {
        
        protected readonly DbSet<T> dbset;
        private readonly DataContext _db;
        protected DataContext Db => _db;
        private bool disposed;

        /// <summary>
        /// A new logger lookup is made on each access, named after the runtime type, so a plain
        /// instance logs under "GenericRepository`1" and a subclass under its own name.
        /// </summary>
        public NLog.ILogger Logger => NLog.LogManager.GetLogger(GetType().Name);
        public GenericRepository(DataContext dataContext)
        {
            this._db = dataContext;
            dbset = Db.Set<T>();
            var typeName = typeof(T).Name;
            
            // The context instance id is logged so log lines show which repositories share one
            // context.
            Logger.Info($"'{typeName}' created with Context {_db.ContextId.InstanceId} ");
        }
        
        public IQueryable<T> GetAll()
        {
            Logger.Info("GetAll " + typeof(T).Name);
            // Returns the set itself; no SQL runs until the caller enumerates or materializes it.
            return _db.Set<T>();
        }

        public virtual async Task<ICollection<T>> GetAllAsync()
        {
            Logger.Info("GetAllAsync " + typeof(T).Name);
            return await _db.Set<T>().ToListAsync();
        }
        
        public virtual T Get(int id)
        {
            Logger.Info("Get " + typeof(T).Name);
            // Find checks entities already tracked by the context before querying, and returns
            // null when no row has that key.
            return _db.Set<T>().Find(id);
        }

        public virtual async Task<T> GetAsync(int id)
        {
            try
            {
                Logger.Info("GetAsync " + typeof(T).Name);
                // Any exception is printed and turned into null, so a failed lookup looks the same
                // as a missing row.
                return await _db.Set<T>().FindAsync(id);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }
        
        public virtual T Add(T t)
        {
            try
            {
                _db.Set<T>().Add(t);
                _db.SaveChanges();
                Logger.Info("Add " + typeof(T).Name);
            }
            catch (Exception e)
            {  
                Console.WriteLine(e);
                throw;
            }
            Logger.Info("Add " + typeof(T).Name);
            return t;
        }
        
        public virtual async Task<T> AddAsync(T t)
        {
            try
            {
                _db.Set<T>().Add(t);
                await _db.SaveChangesAsync();
            }
            catch (Exception e)
            {
                 Console.WriteLine(e);
                throw;
            }
            Logger.Info("AddAsync " + typeof(T).Name);
            return t;
        }
        
        public virtual T Find(Expression<Func<T, bool>> match)
        {
            Logger.Info("Find " + typeof(T).Name);
            // SingleOrDefault returns null for no match and throws when two or more rows match, so
            // the predicate must identify at most one row.
            return _db.Set<T>().SingleOrDefault(match);
        }
        
        public virtual async Task<T> FindAsync(Expression<Func<T, bool>> match)
        {
            Logger.Info("FindAsync " + typeof(T).Name);
            return await _db.Set<T>().SingleOrDefaultAsync(match);
        }
        
        public ICollection<T> FindAll(Expression<Func<T, bool>> match)
        {
            Logger.Info("FindAll " + typeof(T).Name);
            return _db.Set<T>().Where(match).ToList();
        }

        public virtual async Task<ICollection<T>> FindAllAsync(Expression<Func<T, bool>> match, int? limit = null)
        {
            try
            {
                Logger.Info("FindAllAsync " + typeof(T).Name);
                // With limit 5 at most five matching rows come back, and with limit 0 an empty
                // list; there is no ordering, so which rows are taken is not fixed by this code.
                if(limit != null)
                    return await _db.Set<T>().Where(match).Take(limit.Value).ToListAsync();
                return await _db.Set<T>().Where(match).ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        public virtual void Delete(T entity)
        {
            Logger.Info("Delete " + typeof(T).Name);
            try
            {
                // Remove marks the entity deleted by its key, so the row goes on the following
                // SaveChanges.
                _db.Set<T>().Remove(entity);
                _db.SaveChanges();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        public virtual async Task<int> DeleteAsync(T entity)
        {
            try
            {
                _db.Set<T>().Remove(entity);
                Logger.Info("DeleteAsync " + typeof(T).Name);
                // The result is the count of rows the save affected, as reported by EF Core.
                return await _db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
        
        public async Task<int> DeleteRangeAsync(ICollection<T> entities)
        {
            try
            {
                _db.Set<T>().RemoveRange(entities);
                Logger.Info("DeleteRangeAsync " + typeof(T).Name);
                return await _db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        public virtual T Update(T t, object key)
        {
            // A null entity returns null without touching the database.
            if (t == null)
                return null;
            // The stored row is loaded by key, then SetValues copies t's property values onto it
            // by name; if no row has the key nothing is saved and null is returned, just as for a
            // null t.
            T exist = _db.Set<T>().Find(key);
            if (exist != null)
            {
                _db.Entry(exist).CurrentValues.SetValues(t);
                _db.SaveChanges();
            }
            Logger.Info("Update " + typeof(T).Name);
            return exist;
        }
        
        public virtual async Task<T> UpdateAsync(T t, object key)
        {
            if (t == null)
                return null;
            T exist = await _db.Set<T>().FindAsync(key);
            if(exist != null)
            {
                _db.Entry(exist).CurrentValues.SetValues(t);
                await _db.SaveChangesAsync();
            }
            Logger.Info("UpdateAsync " + typeof(T).Name);
            return exist;
        }

        /// <summary>
        /// Inserts when the key is absent, otherwise overwrites the stored row's values as Update
        /// does.
        /// </summary>
        public virtual async Task<T> AddOrUpdateAsync(T t, object key)
        {
             try
            {
                if (t == null)
                    return null;
                T exist = await _db.Set<T>().FindAsync(key);
                if(exist != null)
                {
                    _db.Entry(exist).CurrentValues.SetValues(t);
                    await _db.SaveChangesAsync();
                }
                else
                    return await AddAsync(t);
                Logger.Info("AddOrUpdateAsync " + typeof(T).Name);
                return exist;  
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
           
        }

        public int Count()
        {
            Logger.Info("Count " + typeof(T).Name);
            // Runs a COUNT over the whole table for T, with no filter.
            return _db.Set<T>().Count();
        }

        public async Task<int> CountAsync()
        {
            Logger.Info("CountAsync " + typeof(T).Name);
            return await _db.Set<T>().CountAsync();
        }

        public virtual void Save()
        {
            Logger.Info("Save " + typeof(T).Name);
            _db.SaveChanges();
        }
        
         public virtual async Task<int> SaveAsync()
        {
            Logger.Info("SaveAsync " + typeof(T).Name);
            return await _db.SaveChangesAsync();
        }

        public virtual IQueryable<T> FindBy(Expression<Func<T, bool>> predicate)
        {
            IQueryable<T> query = _db.Set<T>().Where(predicate);
            Logger.Info("FindBy " + typeof(T).Name);
            return query;
        }

        public virtual async Task<ICollection<T>> FindByAsync(Expression<Func<T, bool>> predicate)
        {
            Logger.Info("FindByAsync " + typeof(T).Name);
            return await _db.Set<T>().Where(predicate).ToListAsync();
        }

        public IQueryable<T> GetAllIncluding(params Expression<Func<T, object>>[] includeProperties)
        {
            // Each include adds eager loading of one navigation, so GetAllIncluding(x => x.Items)
            // returns rows with Items filled in when the query runs.
            IQueryable<T> queryable = GetAll();
            foreach (Expression<Func<T, object>> includeProperty in includeProperties)
            {
                queryable = queryable.Include(includeProperty);
            }
                Logger.Info("GetAllIncluding " + typeof(T).Name);

            return queryable;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Only the explicit Dispose path releases the context, and the flag makes
                    // repeated Dispose calls do nothing more.
                    _db.Dispose();
                }
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        
        public async Task<int> DeleteAllAsync()
        {
            // Every row is first loaded into memory synchronously with ToList, then marked
            // deleted, and one SaveChangesAsync removes them all.
            _db.Set<T>().RemoveRange(_db.Set<T>().ToList());
            Logger.Info("DeleteAllAsync " + typeof(T).Name);
            return await _db.SaveChangesAsync();
        }
        
        public async Task<bool> AddRangeAsync(ICollection<T> entities)
        {
            try
            {
                // All entities are marked added and committed in one save; on failure false is
                // returned and the entities stay in the context's change tracker.
                await _db.Set<T>().AddRangeAsync(entities);
                await _db.SaveChangesAsync();
                Logger.Info("AddRangeAsync " + typeof(T).Name);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
            
        }
        
        public bool UpdateRange(ICollection<T> entities)
        {
            try
            {
              // Attaches the entities and what they reference: rows already stored are marked
              // modified, the others added. Packages already stored keep their local state.
              foreach (var entity in entities)
                  _db.ChangeTracker.TrackGraph(entity, n => n.Entry.State = n.Entry.GetDatabaseValues() == null ? EntityState.Added
                      : n.Entry.Entity is ApiClient.PackageModel ? EntityState.Unchanged : EntityState.Modified);
              // Each entity reached by TrackGraph was checked with its own database lookup before
              // this point; this single save then writes the inserts and updates together, and any
              // failure surfaces only as false.
              _db.SaveChanges();
              Logger.Info("UpdateRange " + typeof(T).Name);
              return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }

        }

        public async Task<bool> Exists(object key)
        {
            // A null key returns false without querying.
            if (key == null)
                return false;

            // FindAsync also starts tracking the loaded entity in the context, so an existence
            // check leaves it tracked.
            var exist = await _db.Set<T>().FindAsync(key);
            Logger.Info("Exists " + typeof(T).Name);
            return exist != null;
        }
    }
}
