using System.Linq.Expressions;

namespace Obdenix.HUB.Data.Repositories;

/// <summary>
/// What every repository offers on its one entity set (see <see cref="Repository{TEntity}"/>); its
/// add, update and remove methods only stage changes for the shared context's SaveChanges.
/// </summary>
public interface IRepository<TEntity> where TEntity : class
{
	void Add(TEntity entity);

	Task<TEntity> AddAsync(TEntity item);

	void AddRange(IEnumerable<TEntity> entities);

	void Update(TEntity entity);

	void UpdateRange(IEnumerable<TEntity> entities);

	void Remove(TEntity entity);

	void RemoveRange(IEnumerable<TEntity> entities);

	Task<int> CountAsync();

	Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate);

	TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate);

	Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, string noLockTableNames = null, params Expression<Func<TEntity, object>>[] includes);

	Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, params Expression<Func<TEntity, object>>[] includes);

	Task RemoveRangeAsync(Expression<Func<TEntity, bool>> predicate);

	IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate);

	Task<List<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate, bool asNoTracking = false, string noLockTableNames = null);

	Task<bool> AnyAsync(Expression<Func<TEntity, bool>> predicate);

	Task<TEntity> GetSingleOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);

	ValueTask<TEntity> GetAsync(int id);

	Task<List<TEntity>> GetAllAsync(Expression<Func<TEntity, bool>> predicate, params Expression<Func<TEntity, object>>[] includes);

	List<TEntity> GetAll();

	Task<List<TEntity>> GetAllAsync(string noLockTableNames = null);

	Task<List<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> include, string noLockTableNames = null);

	IQueryable<TEntity> GetAllQueryable(string noLockTableNames = null, Expression<Func<TEntity, bool>> predicate = null);
}
