/*
 * Reads shared variable lists through Entity Framework, either all of them or only those reachable
 * by a user through user group membership, and empties a user's list table with raw SQL. The
 * user-scoped reads first await UpdateVariableListDBObjectIDsAsync, then filter with
 * GetUserSharedVariableListsQuery. DeleteTableAllDataAsync uses the same query as a permission
 * check before calling TruncateTableCoreAsync, which runs the SQL on its own SqlConnection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obdenix.HUB.Data.Common.Helpers;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        private const int ImportCommandTimeoutSeconds = 600;
        /// <summary>
        /// Taken from the context's connection in the constructor, so raw SQL commands can open
        /// separate connections to the same database.
        /// </summary>
        private string _connectionString;

        public SharedVariableListRepository(ObdenixHubDataBaseContext context) : base(context)
        {
            _connectionString = Context.Database.GetDbConnection().ConnectionString;
        }

        /// <summary>
        /// The lists the user may see: those assigned to a user group the user belongs to.
        /// </summary>
        private IQueryable<SharedVariableList> GetUserSharedVariableListsQuery(int userId)
            => Context.SharedVariableLists.Where(l => l.UserGroupSharedVariableLists.Any(g => g.UserGroup.UserGroupUsers.Any(u => u.UserId == userId)));

        public Task<List<SharedVariableList>> GetSharedVariableListsAsync()
        {
            // Loads every list with its group links whatever the user, unlike the user-scoped
            // methods below.
            return Context.SharedVariableLists.Include(p => p.UserGroupSharedVariableLists).ToListAsync();
        }

        /// <summary>
        /// Gets available SharedVariableList for the specified user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        public async Task<List<SharedVariableList>> GetUserSharedVariableListsAsync(int userId)
        {
            // Awaited before building the query, so the two run in order and never overlap on the
            // shared context.
            await UpdateVariableListDBObjectIDsAsync();

            IQueryable<SharedVariableList> query = GetUserSharedVariableListsQuery(userId);

            return await query.ToListAsync();
        }

        public async Task<SharedVariableList?> GetUserSharedVariableListAsync(int sharedVariableListID, int userId)
        {
            await UpdateVariableListDBObjectIDsAsync();

            IQueryable<SharedVariableList> query = GetUserSharedVariableListsQuery(userId);

            return await query.FirstOrDefaultAsync(p => p.SharedVariableListId == sharedVariableListID);
        }

        public async Task<bool> DeleteTableAllDataAsync(string tableName, int userId)
        {
            IQueryable<SharedVariableList> query = GetUserSharedVariableListsQuery(userId);

            // The name match ignores case, so "Prices" passes for a list named "prices"; no match
            // throws instead of returning false.
            if (!await query.AnyAsync(p => p.Name.ToLower() == tableName.ToLower()))
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
            }
            await TruncateTableCoreAsync(tableName);

            return true;
        }

        #region Private Methods

        private async Task TruncateTableCoreAsync(string tableName)
        {
            // This connection is separate from the EF context, so the truncate is not part of any
            // context transaction.
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("BEGIN TRANSACTION");
              sb.AppendLine("BEGIN TRY");
                // The table name goes through DataTableHelper.QuoteIdentifier and sits in the
                // variablelist schema.
                sb.AppendLine($"DECLARE @CurrentIdentity INT = IDENT_CURRENT('[variablelist].{DataTableHelper.QuoteIdentifier(tableName)}');");
                // The last identity value plus one is the reseed value. Example: last id 41 gives
                // 42, and because TRUNCATE resets the identity, the next inserted row gets 42, so
                // numbering continues instead of restarting.
                sb.AppendLine($"SET @CurrentIdentity = @CurrentIdentity + 1;");
                sb.AppendLine($"TRUNCATE TABLE variablelist.{DataTableHelper.QuoteIdentifier(tableName)}");
                sb.AppendLine($"DBCC CHECKIDENT('[variablelist].{DataTableHelper.QuoteIdentifier(tableName)}', RESEED, @CurrentIdentity);");
              sb.AppendLine("COMMIT");
            sb.AppendLine("END TRY");
            // Any error rolls back the truncate and reseed together and rethrows to
            // ExecuteNonQueryAsync.
            sb.AppendLine("BEGIN CATCH");
              sb.AppendLine("ROLLBACK;");
              sb.AppendLine("THROW;");
            sb.AppendLine("END CATCH");
            string sql = sb.ToString();

            await using var command = new SqlCommand(sql, conn);
            await command.ExecuteNonQueryAsync();
        }


        #endregion
    }
}
