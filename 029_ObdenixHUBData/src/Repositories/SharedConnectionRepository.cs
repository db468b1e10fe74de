/*
 * Reads and writes shared connections through the EF context, limiting most reads to connections
 * the user reaches through membership in a user group. GetUserSharedConnectionsQuery is the shared
 * access filter behind the user-scoped list, the single fetch and the delete check. Saving inserts
 * or updates depending on the id, and linking a connection to a group first checks whether that
 * link already exists. Deletion confirms access through the filter, then runs raw T-SQL on a
 * separate SqlConnection that removes the group links before the connection itself, inside one
 * transaction.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;
using Microsoft.Data.SqlClient;
using System.Data;
using Obdenix.HUB.Common.Resources;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedConnectionRepository : Repository<SharedConnection>
    {
        /// <summary>
        /// Captured at construction so DeleteConnection can open its own ADO.NET connection to the
        /// same database, independent of the context's connection.
        /// </summary>
        private readonly string _connectionString;

        public SharedConnectionRepository(ObdenixHubDataBaseContext context) : base(context)
        {
			_connectionString = Context.Database.GetDbConnection().ConnectionString;
		}

        /// <summary>
        /// The connections the user may see: those assigned to a user group the user belongs to, with their type and groups.
        /// </summary>
        private IQueryable<SharedConnection> GetUserSharedConnectionsQuery(int userId)
            => Context.SharedConnections.Include(c => c.SharedConnectionType).Include(c => c.UserGroupSharedConnections).ThenInclude(g => g.UserGroup)
                .Where(c => c.UserGroupSharedConnections.Any(g => g.UserGroup.UserGroupUsers.Any(u => u.UserId == userId)));

        public Task<List<SharedConnection>> GetUserSharedConnectionsAsync(int userId)
        {
            return GetUserSharedConnectionsQuery(userId).ToListAsync();
        }
        
        /// <summary>
        /// The group key is matched case-insensitively by lowering both sides. If no group matches,
        /// an empty list is returned.
        /// </summary>
        public async Task<List<SharedConnection>> GetUserSharedConnectionsAsync(string userGroupKey)
        {
            // Both sides are lowered inside the query. Only the first matching group is used. Its
            // connections come from the ThenInclude chain, so each one carries its type but not
            // its group links.
            return (await Context.UserGroups
                              .Where(p => p.Key.ToLower() == userGroupKey.ToLower())
                              .Include(p => p.UserGroupSharedConnections)
                              .ThenInclude(p => p.SharedConnection)
                              .ThenInclude(p => p.SharedConnectionType)                                                          
                              .FirstOrDefaultAsync())
                          ?.UserGroupSharedConnections
                             .Select(p =>
                                     {
                                         return p.SharedConnection;
                                     })                          
                          .ToList() ?? new List<SharedConnection>();
        }

        public Task<List<SharedConnection>> GetSharedConnectionsAsync()
        {
            // Includes the link rows only, not the connection type or the UserGroup behind each
            // link, and applies no user filter.
            return Context.SharedConnections.Include(p => p.UserGroupSharedConnections).ToListAsync();
        }

        public async Task<SharedConnection> GetUserSharedConnectionAsync(int sharedConnectionID, int userId)
        {
            // Returns null both when the id does not exist and when no group of the user grants
            // it, so callers cannot tell these cases apart.
            return await GetUserSharedConnectionsQuery(userId).FirstOrDefaultAsync(p => p.SharedConnectionId == sharedConnectionID);
        }

        public Task<List<SharedConnectionType>> GetSharedConnectionTypesAsync()
        {
            return Context.SharedConnectionTypes.ToListAsync();
        }

        public Task<SharedConnection> GetSharedConnectionAsync(int sharedConnectionID)
        {
            // No user check and no related data are loaded here.
            return Context.SharedConnections.FirstOrDefaultAsync(p => p.SharedConnectionId == sharedConnectionID);
        }
        
        public Task SaveSharedConnectionAsync(SharedConnection sharedConnection)
        {                                
            // An id of zero or less is treated as new, so the database assigns the key. A positive
            // id is attached with Update, which marks the entity as modified and writes it whole.
            if (sharedConnection.SharedConnectionId <= 0)
            {
                Context.SharedConnections.Add(sharedConnection);
            }
            else
            {         
                Context.SharedConnections.Update(sharedConnection);
            }
            
            return Context.SaveChangesAsync();
        }

        public async Task SaveSharedConnectionUserGroupAsync(int sharedConnectionId, int userGroupId)
        {
            // The existence check turns repeated calls for the same pair into a no-op, and the
            // context is only saved when a link is actually added.
            var exists = await Context.UserGroupSharedConnections.AnyAsync(p => p.UserGroupId == userGroupId && p.SharedConnectionId == sharedConnectionId);

            if (!exists)
            {
                var userGroupSharedConnection = new UserGroupSharedConnection
                                                {
                                                    SharedConnectionId = sharedConnectionId,
                                                    UserGroupId = userGroupId
                                                };

                Context.UserGroupSharedConnections.Add(userGroupSharedConnection);
                await Context.SaveChangesAsync();
            }                      
        }

        public async Task<bool> DeleteConnection(int sharedConnectionID, int userId)
        {
            // Access goes through the user filter, so an id that does not exist and one the user
            // cannot see both raise the same localized exception. Any other failure also surfaces
            // as an exception, which means the method never returns false.
            var sharedConnection = await GetUserSharedConnectionsQuery(userId).AnyAsync(p => p.SharedConnectionId == sharedConnectionID);

            if (!sharedConnection)
            {
               throw new Exception(ResourcesHelper.GetValue("_General_ThereIsNoSuchAConnectionAssociatedWithTheUser"));
            }

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var sql = new StringBuilder();
            // The link rows are deleted before the connection they refer to. If either delete
            // fails, CATCH rolls back both and THROW re-raises the error, which then surfaces from
            // ExecuteNonQueryAsync.
            sql.AppendLine("BEGIN TRANSACTION");
            sql.AppendLine("BEGIN TRY");
            sql.AppendLine("DELETE FROM [dbo].[UserGroupSharedConnections] WHERE [SharedConnectionID] = @SharedConnectionID");
            sql.AppendLine("DELETE FROM [dbo].[SharedConnections] WHERE [SharedConnectionID] = @SharedConnectionID");
            sql.AppendLine("COMMIT");
            sql.AppendLine("END TRY");
            sql.AppendLine("BEGIN CATCH");
            sql.AppendLine("ROLLBACK;");
            sql.AppendLine("THROW;");
            sql.AppendLine("END CATCH");

            var sqlString = sql.ToString();

            await using var command = new SqlCommand(sqlString, conn);
            // The one parameter serves both DELETE statements.
            command.Parameters.AddWithValue("@SharedConnectionID", sharedConnectionID);

            await command.ExecuteNonQueryAsync();
            return true;
        }

        public void UpdateSharedConnectionEncryption()
        {
            // Loads every connection and marks all of them as modified, so SaveChanges writes each
            // row back with its current values. Whatever the model applies when writing properties
            // is therefore applied again to every row. Unlike the other members, this method runs
            // synchronously.
            List<SharedConnection> sharedConnections = Context.SharedConnections.ToList();
            Context.SharedConnections.UpdateRange(sharedConnections);
            Context.SaveChanges();
        }
    }
}
