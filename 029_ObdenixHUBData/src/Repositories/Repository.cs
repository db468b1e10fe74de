using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Extensions;

namespace Obdenix.HUB.Data.Repositories;

/// <summary>
/// Generic base that works on one DbSet; none of its add, update or remove methods save, so the
/// caller must call SaveChanges on the shared context.
/// </summary>
public class Repository<TEntity> : IRepository<TEntity> where TEntity : class
{
	#region PROTECTED FIELDS

	protected readonly ObdenixHubDataBaseContext Context;
	protected readonly DbSet<TEntity> Entities;

	#endregion

	#region CONSTRUCTOR

	protected Repository(ObdenixHubDataBaseContext context)
	{
		Context = context;
		Entities = context.Set<TEntity>();
	}

	#endregion

	#region PUBLIC METHODS

	/// <summary>
	/// Adds a single entity to the repository.
	/// </summary>
	/// <param name="entity">The entity to add.</param>
	public virtual void Add(TEntity entity)
	{
		Entities.Add(entity);
	}

	/// <summary>
	/// Adds a single item.
	/// </summary>
	/// <param name="item">item to add.</param>
	public virtual async Task<TEntity> AddAsync(TEntity item)
	{
		var result = await Context.Set<TEntity>().AddAsync(item);
		return result.Entity;
	}

	/// <summary>
	/// Adds multiple entities to the repository.
	/// </summary>
	/// <param name="entities">The entities to add.</param>
	public virtual void AddRange(IEnumerable<TEntity> entities)
	{
		Entities.AddRange(entities);
	}


	/// <summary>
	/// Updates a single entity in the repository.
	/// </summary>
	/// <param name="entity">The entity to update.</param>
	public virtual void Update(TEntity entity)
	{
		Entities.Update(entity);
	}

	/// <summary>
	/// Updates multiple entities in the repository.
	/// </summary>
	/// <param name="entities">The entities to update.</param>
	public virtual void UpdateRange(IEnumerable<TEntity> entities)
	{
		Entities.UpdateRange(entities);
	}


	/// <summary>
	/// Removes a single entity from the repository.
	/// </summary>
	/// <param name="entity">The entity to remove.</param>
	public virtual void Remove(TEntity entity)
	{
		Entities.Remove(entity);
	}

	/// <summary>
	/// Removes multiple entities from the repository.
	/// </summary>
	/// <param name="entities">The entities to remove.</param>
	public virtual void RemoveRange(IEnumerable<TEntity> entities)
	{
		Entities.RemoveRange(entities);
	}


	/// <summary>
	/// Asynchronously gets the amount of entities.
	/// </summary>
	/// <returns>The amount of entities.</returns>
	public virtual Task<int> CountAsync()
	{
		return Entities.CountAsync();
	}

	/// <summary>
	/// Asynchronously gets the amount of entities that match an expression.
	/// </summary>
	/// <param name="predicate">The expression to filter by.</param>
	/// <returns>The amount of entities that match an expression.</returns>
	public virtual Task<int> CountAsync(Expression<Func<TEntity, bool>> predicate)
	{
		return Entities.CountAsync(predicate);
	}

	/// <summary>
	/// Gets the first item that matches a specific expression, or null if not found.
	/// </summary>
	/// <param name="predicate">The expression to filter by.</param>
	/// <returns>The first item that matches the expression, or null if not found.</returns>
	public virtual TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate)
	{
		return Entities.FirstOrDefault(predicate);
    }

    /// <summary>
    /// Get a single or default item with noLock
    /// </summary>
    /// <param name="predicate">filter expression</param>
    /// <param name="noLockTableNames">no lock table name</param>
    /// <param name="includes">include tables</param>
    public virtual Task<TEntity?> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate,
        string noLockTableNames = null, params Expression<Func<TEntity, object>>[] includes)
    {
        // Includes are chained onto the set first, then the no-lock hint, and only after that the
        // predicate.
        return includes
                .Aggregate<Expression<Func<TEntity, object>>, IQueryable<TEntity>>(Entities,
                    (current, include) => current.Include(include))
                .WithNoLock(noLockTableNames)
            .FirstOrDefaultAsync(predicate);
    }

    /// <summary>
    /// Get a single or default item
    /// </summary>
    /// <param name="predicate">filter expression</param>
    /// <param name="includes">include tables</param>
    public virtual Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate,
        params Expression<Func<TEntity, object>>[] includes)
    {
        // Forwards with null table names, which means no lock hint is applied.
        return FirstOrDefaultAsync(predicate, null, includes);
    }

	/// <summary>
	/// Deletes a set of entities matching a predicate
	/// </summary>
	/// <param name="predicate">The predicate to match against when looking for entities to delete</param>
	public async Task RemoveRangeAsync(Expression<Func<TEntity, bool>> predicate)
	{
		// Matching rows are loaded before removal, so a large match pulls every row into memory;
		// nothing is deleted until SaveChanges.
		var listResult = await Context.Set<TEntity>().Where(predicate).ToListAsync();
		Context.Set<TEntity>().RemoveRange(listResult);
	}

	/// <summary>
	/// Gets a list of elements that match an expression, or empty list if not found.
	/// </summary>
	/// <param name="predicate">The expression to filter by.</param>
	/// <returns>The list of elements that match the expression, or empty list if not found</returns>
	public virtual IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
	{
		// Returns a deferred query; it runs against the database each time it is enumerated.
		return Entities.Where(predicate);
	}

    /// <summary>
	/// Asynchronously gets a list of elements that match an expression, or empty list if not found.
	/// </summary>
	/// <param name="predicate">The expression to filter by.</param>
	/// <param name="asNoTracking">Should it be loaded as not tracked</param>
	/// <param name="noLockTableNames">Should the NoLock pattern be used - if yes comma separated list of the DB Table(s)</param>
	/// <returns>The list of elements that match the expression, or empty list if not found</returns>
	public virtual Task<List<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate, bool asNoTracking = false,
        string noLockTableNames = null)
    {
        var result = Entities.Where(predicate).WithNoLock(noLockTableNames);
		return asNoTracking ? result.AsNoTracking().ToListAsync() : result.ToListAsync();
    }


	/// <summary>
	/// Asynchonously checks if any entities matches an expression.
	/// </summary>
	/// <param name="predicate">The expression to filter by.</param>
	/// <returns>True if any entities matches the expression, otherwise false.</returns>
	public virtual Task<bool> AnyAsync(Expression<Func<TEntity, bool>> predicate)
	{
		return Entities.AnyAsync(predicate);
	}

	/// <summary>
	/// Asynchronously gets a single or default element that match an expression
	/// </summary>
	/// <param name="predicate">The expression to filter by</param>
	/// <returns>The found element as a single or default record</returns>
	public virtual Task<TEntity> GetSingleOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
	{
		// Throws if more than one entity matches the predicate.
		return Entities.SingleOrDefaultAsync(predicate);
	}

	/// <summary>
	/// Asynchronously gets the element that matches a specific id, or null if not found.
	/// </summary>
	/// <param name="id">The value to find the element by.</param>
	/// <returns>The element that matches the id, or null.</returns>
	public virtual ValueTask<TEntity> GetAsync(int id)
	{
		// FindAsync looks in the tracked entities first, so it may return a tracked instance
		// without a database call.
		return Entities.FindAsync(id);
	}

	/// <summary>
	/// Asynchronously gets a list of all elements that match an expression, or empty list if not found.
	/// </summary>
	/// <param name="predicate">The expression to filter by</param>
	/// <param name="includes">A collection of includes</param>
	/// <returns>A list of all elements that match the expression, or empty list if not found</returns>
	public virtual Task<List<TEntity>> GetAllAsync(Expression<Func<TEntity, bool>> predicate,
		params Expression<Func<TEntity, object>>[] includes)
	{
		return
		includes
				.Aggregate<Expression<Func<TEntity, object>>, IQueryable<TEntity>>(Entities,
					(current, include) => current.Include(include))
				.Where(predicate).ToListAsync();
	}

	/// <summary>
	/// Gets all elements.
	/// </summary>
	/// <returns>All elements</returns>
	public virtual List<TEntity> GetAll()
	{
		return this.Entities.ToList();
	}

    /// <summary>
    /// Gets all elements asynchronously.
    /// </summary>
    /// <param name="noLockTableNames">no lock table names</param>
    /// <returns>All elements</returns>
    public virtual Task<List<TEntity>> GetAllAsync(string noLockTableNames = null)
    {
        return this.Entities.WithNoLock(noLockTableNames).ToListAsync();
    }

    /// <summary>
    /// Gets all elements asynchronously with include navigation properties
    /// </summary>
    /// <param name="include">include query for navigation properties</param>
    /// <param name="noLockTableNames">no lock table names</param>
    /// <returns>All elements with include navigation properties</returns>
    public virtual Task<List<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> include, string noLockTableNames = null)
    {
        IQueryable<TEntity> query = Entities;
        // A null include delegate leaves the query unchanged.
        if (include != null)
        {
            query = include(query);
        }

        return query.WithNoLock(noLockTableNames).ToListAsync();
    }

    /// <summary>
	/// Returns all records matching the predicate – if supplied – otherwise all records
	/// </summary>
	/// <param name="noLockTableNames">no lock table names</param>
	/// <param name="predicate">The predicate</param>
	/// <returns>Records matching the predicate or all records</returns>
	public virtual IQueryable<TEntity> GetAllQueryable(string noLockTableNames = null,
		Expression<Func<TEntity, bool>> predicate = null)
	{
		IQueryable<TEntity> result = Entities;

		// A null predicate returns every row, with only the no-lock hint applied.
		if (predicate is null)
		{
			return result.WithNoLock(noLockTableNames);
		}

		return result.Where(predicate).WithNoLock(noLockTableNames);
	}

	#endregion
}
