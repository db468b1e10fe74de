using Microsoft.EntityFrameworkCore;

namespace Obdenix.HUB.Data.Extensions
{
    /// <summary>
    /// Query helpers that pair with WithNoLockCommandInterceptor. They have no effect unless that
    /// interceptor is registered on the context.
    /// </summary>
    public static class QueryableExtensions
    {
        private const string UseNoLock = "UseNoLock:";

        /// <summary>
        /// Adds WITH NOLOCK to the SELECT statements of the tables presented in TableNames.
        /// </summary>
        /// <typeparam name="TEntity">The type of the query result.</typeparam>
        /// <param name="query">The query to which the WITH NOLOCK clause will be added.</param>
        /// <param name="tableNames">String representing the tables for which WITH NOLOCK should be added. Should be like TableA,TableA AS a,TableB,TableB Asb </param>
        /// <returns>The modified query with WITH NOLOCK applied.</returns>
        public static IQueryable<TEntity> WithNoLock<TEntity>(this IQueryable<TEntity> query, string? tableNames = null)
        {
            // A null list leaves the query untagged. The tag becomes an SQL comment line
            // "UseNoLock::TableA,TableB", and the interceptor reads the table list from it up to
            // the line break.
            return tableNames is not null
                ? query.TagWith(UseNoLock + ":" + tableNames)
                : query;
        }
    }
}
