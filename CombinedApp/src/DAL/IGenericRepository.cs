/*
 * Sets out the data-access operations shared by every repository, each in synchronous and
 * asynchronous forms. Queries take expression trees rather than delegates, so a query provider can
 * translate the filter. The IQueryable results stay open for further composition before they run.
 * Changes are written through Save or SaveAsync.
 */
using System.Linq.Expressions;

namespace CombinedApp.DAL;

public interface IGenericRepository<T> where T : class
{
	T Add(T t);

	Task<T> AddAsync(T t);

	/// <summary>
	/// The key is typed as object, so callers can pass whatever key type the entity uses.
	/// </summary>
	Task<T> AddOrUpdateAsync(T t, object key);

	int Count();

	Task<int> CountAsync();

	void Delete(T entity);

	Task<int> DeleteAsync(T entity);

	void Dispose();

	T Find(Expression<Func<T, bool>> match);

	ICollection<T> FindAll(Expression<Func<T, bool>> match);

	/// <summary>
	/// A null limit means no cap is given on the number of results.
	/// </summary>
	Task<ICollection<T>> FindAllAsync(Expression<Func<T, bool>> match, int? limit = null);

	Task<T> FindAsync(Expression<Func<T, bool>> match);

	IQueryable<T> FindBy(Expression<Func<T, bool>> predicate);

	Task<ICollection<T>> FindByAsync(Expression<Func<T, bool>> predicate);

	T Get(int id);

	IQueryable<T> GetAll();

	Task<ICollection<T>> GetAllAsync();

	IQueryable<T> GetAllIncluding(params Expression<Func<T, object>>[] includeProperties);

	Task<T> GetAsync(int id);

	void Save();

	Task<int> SaveAsync();

	T Update(T t, object key);

	Task<T> UpdateAsync(T t, object key);

	Task<int> DeleteAllAsync();

	Task<bool> AddRangeAsync(ICollection<T> entities);

	Task<int> DeleteRangeAsync(ICollection<T> entities);

	Task<bool> Exists(object key);

	bool UpdateRange(ICollection<T> entities);
}
