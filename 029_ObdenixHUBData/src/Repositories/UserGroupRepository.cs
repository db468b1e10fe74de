/*
 * Reads and writes user groups and their links to users, boxes, box groups, shared connections,
 * projects and variable lists, through the EF Core context inherited from Repository<UserGroup>.
 * Reads are EF queries that eager-load the navigations each caller needs and return null when
 * nothing matches. The two delete methods do not use the context: each runs one T-SQL batch on its
 * own SqlConnection built from the context's connection string, so entities already tracked by the
 * context are not updated by them. Link-saving methods either replace a group's rows wholesale or
 * apply a diff. SaveUserGroupBoxAsync relies on GetOrCreateUserDefaultGroupAsync, which is
 * serialized by a static semaphore.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    public class UserGroupRepository : Repository<UserGroup>
    {
        /// <summary>
        /// Access right id that marks a group as the admin group; GetOrCreateAdminGroup uses it
        /// both to find an existing group and to tag a new one.
        /// </summary>
        private const int AdminAccessRightId = 1;

        /// <summary>
        /// Read once from the context in the constructor and used only by DeleteUserGroup and
        /// DeleteUser to open their own connections.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Static with a count of 1, so at most one GetOrCreateUserDefaultGroupAsync
        /// check-and-insert runs at a time across every instance in this process; it does not
        /// coordinate separate processes.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public UserGroupRepository(ObdenixHubDataBaseContext context) : base(context)
        {
            _connectionString = Context.Database.GetDbConnection().ConnectionString;
        }

        /// <summary>
        /// Resolves the user's group from the first UserGroupUsers row, then returns that group's
        /// link to the box by numeric id with its BoxGroup loaded. A user with no membership gives
        /// a null group id for the filter.
        /// </summary>
        public async Task<UserGroupBox> GetUserGroupBoxAsync(int boxID, int userId)
        {
            var ugu = await Context.UserGroupUsers
                .FirstOrDefaultAsync(p => p.UserId == userId);

            var userGroupId = ugu?.UserGroupId;

            return await Context.UserGroupBoxes
                .Include(p => p.BoxGroup)
                .Where(p => p.BoxId == boxID && p.UserGroupId == userGroupId)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same two-step lookup as the overload above, but matches the box by DeviceID with both
        /// sides lowered so the match ignores case, and also loads Box and BoxPermission.
        /// </summary>
        public async Task<UserGroupBox> GetUserGroupBoxAsync(string deviceId, int userId)
        {
            var ugu = await Context.UserGroupUsers
                .FirstOrDefaultAsync(p => p.UserId == userId);

            var userGroupId = ugu?.UserGroupId;

            return await Context.UserGroupBoxes
                .Include(p => p.BoxGroup)
                .Include(p => p.Box)
                .Include(p => p.BoxPermission)
                .Where(p => p.Box.DeviceID.ToLower() == deviceId.ToLower() && p.UserGroupId == userGroupId)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Skips the membership lookup and takes the group id directly. The id is nullable, so
        /// callers can pass a value they resolved themselves.
        /// </summary>
        public async Task<UserGroupBox> GetUserGroupBoxByIdAsync(int boxId, int? userGroupId)
        {
            return await Context.UserGroupBoxes
                .Include(p => p.BoxGroup)
                .Include(p => p.Box)
                .Include(p => p.BoxPermission)
                .Where(p => p.Box.BoxId == boxId && p.UserGroupId == userGroupId)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Like GetUserGroupBoxByIdAsync, but the group id is required and only BoxGroup is loaded.
        /// </summary>
        public async Task<UserGroupBox> GetUserGroupBoxByUserGroupAsync(int boxId, int userGroupId)
        {
            return await Context.UserGroupBoxes
                .Include(p => p.BoxGroup)
                .Where(p => p.BoxId == boxId && p.UserGroupId == userGroupId)
                .FirstOrDefaultAsync();
        }

        public Task<List<UserGroup>> GetUserGroupsAsync()
        {
            return Context.UserGroups.Include(p => p.UserGroupUsers).ThenInclude(p => p.User).Include(p => p.UserGroupBoxes).ToListAsync();
        }

        /// <summary>
        /// Loads every group with seven include paths, a much larger graph than GetUserGroupsAsync:
        /// box permissions, API keys, changes, test sync rows and access rights with their
        /// AccessRight.
        /// </summary>
        public Task<List<UserGroup>> GetUserGroupsWithDataAsync()
        {
            return Context.UserGroups
                .Include(p => p.UserGroupUsers).ThenInclude(p => p.User)
                .Include(p => p.UserGroupBoxes).ThenInclude(p => p.BoxPermission)
                .Include(p => p.ApiKeys)
                .Include(p => p.UserGroupChanges)
                .Include(p => p.TestSyncUserGroups)
                .Include(p => p.UserGroupAccessRights).ThenInclude(p => p.AccessRight)
                .ToListAsync();
        }

        public Task<UserGroup> GetUserGroupAsync(int userGroupID)
        {
            return Context.UserGroups
                .Include(p => p.UserGroupUsers).ThenInclude(p => p.User)
                .Include(p => p.UserGroupBoxes).ThenInclude(p => p.Box)
                .Where(p => p.UserGroupId == userGroupID)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Lookup by key instead of id, which also loads each box's BoxStates and the BoxGroup of
        /// each link; returns the first group with that key, or null.
        /// </summary>
        public Task<UserGroup> GetUserGroupAsync(string userGroupKey)
        {
            return Context
                .UserGroups
                .Include(p => p.UserGroupUsers)
                .ThenInclude(p => p.User)
                .Include(p => p.UserGroupBoxes)
                .ThenInclude(p => p.Box)
                .ThenInclude(p => p.BoxStates)
                .Include(p => p.UserGroupBoxes)
                .ThenInclude(p => p.BoxGroup)
                .Where(p => p.Key == userGroupKey)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Deletes rows that reference the group and then the group row itself, all inside one
        /// server-side transaction. On any error the CATCH block rolls back and THROW re-raises, so
        /// ExecuteNonQueryAsync throws. The method therefore returns true or throws, and an unknown
        /// id deletes nothing but still returns true.
        /// </summary>
        public async Task<bool> DeleteUserGroup(int userGroupID)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var sqlQuery = new StringBuilder();
            sqlQuery.AppendLine($"BEGIN TRANSACTION");
            sqlQuery.AppendLine("BEGIN TRY");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserGroupAccessRights] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserGroupBoxes] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserGroupSharedConnections] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserGroupSharedVariableLists] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[BoxGroups] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[ApiKeys] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserGroupChanges] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine("DELETE FROM [dbo].[Notifications] WHERE [UserGroupID] = @UserGroupID");

            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserGroups] WHERE [UserGroupID] = @UserGroupID");
            sqlQuery.AppendLine($"COMMIT");
            sqlQuery.AppendLine("END TRY");
            sqlQuery.AppendLine("BEGIN CATCH");
            sqlQuery.AppendLine("ROLLBACK;");
            sqlQuery.AppendLine("THROW;");
            sqlQuery.AppendLine("END CATCH");
            var sql = sqlQuery.ToString();

            await using var command = new SqlCommand(sql, conn);

            // A single parameter is shared by every statement in the batch, so the id is never
            // concatenated into the SQL text.
            command.Parameters.AddWithValue("@UserGroupID", userGroupID);

            await command.ExecuteNonQueryAsync();

            return true;
        }

        /// <summary>
        /// Clears the user's ownership of shared connections, variable lists and groups, and their
        /// link on client connections, by setting those columns to NULL so the rows outlive the
        /// user. It then deletes user-scoped rows and finally the Users row. The transaction, error
        /// and return behaviour is the same as DeleteUserGroup.
        /// </summary>
        public async Task<bool> DeleteUser(int userID)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var sqlQuery = new StringBuilder();
            sqlQuery.AppendLine($"BEGIN TRANSACTION");
            sqlQuery.AppendLine("BEGIN TRY");
            sqlQuery.AppendLine($"UPDATE SharedConnections SET OwnerUserID = NULL WHERE [OwnerUserID] = @UserID");
            sqlQuery.AppendLine($"UPDATE SharedVariableLists SET OwnerUserID = NULL WHERE [OwnerUserID] = @UserID");
            sqlQuery.AppendLine($"UPDATE UserGroups SET OwnerUserID = NULL WHERE [OwnerUserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserPreferences] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[UserGroupUsers] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[SharedVariableListColumnUserSettings] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[SharedVariableListUserSettings] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[Sessions] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[PushNotificationSubscriptions] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[ObdenixLinkUserTokens] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"UPDATE [dbo].[ObdenixLinkClientConnections] SET [UserID] = NULL WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"DELETE FROM [dbo].[Users] WHERE [UserID] = @UserID");
            sqlQuery.AppendLine($"COMMIT");
            sqlQuery.AppendLine("END TRY");
            sqlQuery.AppendLine("BEGIN CATCH");
            sqlQuery.AppendLine("ROLLBACK;");
            sqlQuery.AppendLine("THROW;");
            sqlQuery.AppendLine("END CATCH");
            var sql = sqlQuery.ToString();

            await using var command = new SqlCommand(sql, conn);

            command.Parameters.AddWithValue("@UserID", userID);

            await command.ExecuteNonQueryAsync();

            return true;
        }

        /// <summary>
        /// Replace-all: every existing connection link of the group is deleted and saved, then one
        /// row per id is added and saved. The two SaveChangesAsync calls commit separately, so a
        /// failure in the second leaves the group with no links. A null list just clears them.
        /// </summary>
        public async Task SaveUserGroupConnectionsAsync(int userGroupID, List<int> connectionIds)
        {
            var usgss = await Context.UserGroupSharedConnections.Where(p => p.UserGroupId == userGroupID).ToArrayAsync();
            Context.UserGroupSharedConnections.RemoveRange(usgss);
            // Committing the removals first means the later Add calls start from an empty set in
            // the database, even when an id is re-added.
            await Context.SaveChangesAsync();

            if (connectionIds != null)
            {
                foreach (var id in connectionIds)
                {
                    Context.UserGroupSharedConnections.Add(new UserGroupSharedConnection()
                    {
                        UserGroupId = userGroupID,
                        SharedConnectionId = id
                    });
                }
            }
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Same replace-all sequence as SaveUserGroupConnectionsAsync, applied to hub flow project
        /// links.
        /// </summary>
        public async Task SaveUserGroupHubFlowProjectsAsync(int userGroupID, List<int> hubFlowProjectIds)
        {
            var usgss = await Context.UserGroupHubFlowProjects.Where(p => p.UserGroupId == userGroupID).ToArrayAsync();
            Context.UserGroupHubFlowProjects.RemoveRange(usgss);
            await Context.SaveChangesAsync();

            if (hubFlowProjectIds != null)
            {
                foreach (var id in hubFlowProjectIds)
                {
                    Context.UserGroupHubFlowProjects.Add(new UserGroupHubFlowProject()
                    {
                        UserGroupId = userGroupID,
                        HubFlowProjectId = id
                    });
                }
            }
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// The webRuntimeProjectIds are stored as ObdenixLinkProjectId values.
        /// </summary>
        public async Task SaveUserGroupWebRuntimeProjectsAsync(int userGroupID, List<int> webRuntimeProjectIds)
        {
            // Same replace-all pattern, applied to the ObdenixLinkProject links.
            var usgss = await Context.UserGroupObdenixLinkProjects.Where(p => p.UserGroupId == userGroupID).ToArrayAsync();
            Context.UserGroupObdenixLinkProjects.RemoveRange(usgss);
            await Context.SaveChangesAsync();

            if (webRuntimeProjectIds != null)
            {
                foreach (var id in webRuntimeProjectIds)
                {
                    Context.UserGroupObdenixLinkProjects.Add(new UserGroupObdenixLinkProject()
                    {
                        UserGroupId = userGroupID,
                        ObdenixLinkProjectId = id
                    });
                }
            }
            await Context.SaveChangesAsync();
        }

        public async Task SaveUserGroupVariableListsAsync(int userGroupID, List<int> variableListIds)
        {
            // Loading the group's links first lets EF fix up svlp.UserGroupSharedVariableList in
            // the loop below, since that navigation is not included in the permission query
            // itself.
            var usgss = await Context.UserGroupSharedVariableLists
                .Where(p => p.UserGroupId == userGroupID).ToArrayAsync();

            // Snapshot of the links before any removal; it later decides which ids are new.
            // Example: existing {1,2}, requested {2,3}: list 1 and its permissions are removed, 2
            // is left with its permissions intact, and only 3 is added.
            var variableLists = usgss;

            // Remove column permissions first, then permissions
            foreach (var svlp in await Context.SharedVariableListPermissions.Where(p => p.UserGroupSharedVariableList.UserGroupId == userGroupID).Include(x => x.ColumnPermissions).ToArrayAsync())
            {
                // A null list means no list is kept, so every permission and link of the group is
                // removed.
                if (variableListIds == null || !variableListIds.Contains(svlp.UserGroupSharedVariableList.SharedVariableListId))
                {
                    foreach (var cp in svlp.ColumnPermissions)
                    {
                        Context.Remove(cp);
                    }
                    // Column permissions are removed before their parent permission, and the link
                    // rows after both. All are committed together by the SaveChangesAsync below.
                    Context.Remove(svlp);
                }
            }

            // Then remove by UserGroup
            foreach (var item in variableLists.Where(x => variableListIds == null || !variableListIds.Contains(x.SharedVariableListId)))
                Context.Remove(item);

            await Context.SaveChangesAsync();

            if (variableListIds != null)
            {
                // Only ids absent from the snapshot are inserted, so lists that are kept do not
                // get a second link row.
                foreach (var id in variableListIds.Where(x => !variableLists.Any(y => x == y.SharedVariableListId)))
                {
                    Context.UserGroupSharedVariableLists.Add(new UserGroupSharedVariableList()
                    {
                        UserGroupId = userGroupID,
                        SharedVariableListId = id
                    });
                }
            }
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Creates the group's link to a box when userGroupBoxID is null, otherwise updates that
        /// link. userGroupId is used only on create; an updated link keeps its group. boxID must
        /// match an existing box, since box is read in both branches.
        /// </summary>
        public async Task SaveUserGroupBoxAsync(int userGroupId, int? userGroupBoxID, string password, string username, int boxID)
        {
            var box = await Context.Boxes
                .FirstOrDefaultAsync(p => p.BoxId == boxID);

            UserGroupBox ugb;
            if (userGroupBoxID != null)
            {
                ugb = await Context.UserGroupBoxes
                    .FirstOrDefaultAsync(p => p.UserGroupBoxId == userGroupBoxID);

                // Boxes with IsHubAuthTrusted get a BoxPermission with TakeScreenshot on. For an
                // existing link it is created only if missing and is saved immediately.
                if (box.IsHubAuthTrusted)
                {
                    var bp = await Context.BoxPermissions
                        .FirstOrDefaultAsync(p => p.UserGroupBoxId == userGroupBoxID);

                    if (bp == null)
                    {
                        bp = new BoxPermission()
                        {
                            UserGroupBoxId = userGroupBoxID.Value,
                            TakeScreenshot = true
                        };
                        await Context.BoxPermissions.AddAsync(bp);
                        await Context.SaveChangesAsync();
                    }
                }
            }
            else
            {
                ugb = new UserGroupBox()
                {
                    UserGroupId = userGroupId
                };

                // Fetched before the Add below because GetOrCreateUserDefaultGroupAsync calls
                // SaveChangesAsync on the same context, which would otherwise also insert this
                // half-built link.
                var group = await GetOrCreateUserDefaultGroupAsync(userGroupId);
                ugb.BoxGroupId = group.BoxGroupId;

                Context.UserGroupBoxes.Add(ugb);

                if (box.IsHubAuthTrusted)
                {
                    // The permission points at ugb by navigation, because ugb has no key yet; EF
                    // fills in UserGroupBoxId when both rows are inserted.
                    var bp = new BoxPermission()
                    {
                        TakeScreenshot = true,
                        UserGroupBox = ugb
                    };
                    await Context.BoxPermissions.AddAsync(bp);
                }
            }

            // Credentials and box are set on both paths. The one save then either updates the link
            // or inserts the link and its permission together.
            ugb.Password = password;
            ugb.Username = username;
            ugb.BoxId = boxID;
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the group's IsDefault box group, creating one named Ungrouped if none exists.
        /// The semaphore keeps the check and insert from interleaving within this process.
        /// </summary>
        public async Task<BoxGroup> GetOrCreateUserDefaultGroupAsync(int userGroupId)
        {
            // Prevent race condition where group is created twice.
            await _semaphore.WaitAsync();

            try
            {
                var defaultGroup = await Context.BoxGroups
                    .Where(p => p.UserGroupId == userGroupId && p.IsDefault)
                    .FirstOrDefaultAsync();

                if (defaultGroup != null)
                    return defaultGroup;

                defaultGroup = new BoxGroup()
                {
                    IsDefault = true,
                    Name = "Ungrouped",
                    UserGroupId = userGroupId
                };

                Context.BoxGroups.Add(defaultGroup);
                await Context.SaveChangesAsync();

                return defaultGroup;
            }
            finally
            {
                // Released in finally so a failing query or save cannot leave later callers
                // waiting forever.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// A non-null id updates that group's name and key; an unknown id makes ug null and throws.
        /// A null id inserts a new group owned by userId. The owner is set only on create.
        /// </summary>
        public async Task<int> SaveUserGroupAsync(int? userGroupID, string name, string key, int userId)
        {
            if (userGroupID != null)
            {
                var ug = await Context.UserGroups
                    .FirstOrDefaultAsync(p => p.UserGroupId == userGroupID);

                ug.Name = name;
                ug.Key = key;
                await Context.SaveChangesAsync();

                return userGroupID.Value;
            }
            else
            {
                var ug = new UserGroup()
                {
                    Name = name,
                    Key = key,
                    OwnerUserId = userId
                };

                Context.UserGroups.Add(ug);
                await Context.SaveChangesAsync();

                // The database-generated id is available here because SaveChangesAsync writes it
                // back to the entity.
                return ug.UserGroupId;
            }
        }

        public async Task SaveUserGroupUserAsync(int userGroupID, int userID)
        {
            var exUgu = await Context.UserGroupUsers
                .FirstOrDefaultAsync(p => p.UserId == userID);

            // the user should be added to only one group, so if is already part of a group, it will be updated
            if (exUgu != null)
            {
                // Only the first membership row found is moved, so the user leaves their previous
                // group instead of gaining a second one.
                exUgu.UserGroupId = userGroupID;
                await Context.SaveChangesAsync();
            }
            else
            {
                var ugu = new UserGroupUser()
                {
                    UserId = userID,
                    UserGroupId = userGroupID
                };

                Context.UserGroupUsers.Add(ugu);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// True when at least one group has exactly this key under the database's string
        /// comparison.
        /// </summary>
        public Task<bool> IsUserGroupKeyValidAsync(string userGroupKey)
        {
            return Context.UserGroups.AnyAsync(p => p.Key == userGroupKey);
        }

        /// <summary>
        /// Returns the first group holding the admin access right; userId is then ignored. If none
        /// exists, it creates a group owned by userId with a random GUID key and links it to that
        /// right.
        /// </summary>
        public async Task<int> GetOrCreateAdminGroup(int userId)
        {
            var ug = await Context.UserGroups
                .Join(
                    Context.UserGroupAccessRights,
                    ug => ug.UserGroupId,
                    ugar => ugar.UserGroupId,
                    (ug, ugar) => new { ug, ugar })
                .Where(x => x.ugar.AccessRightId == AdminAccessRightId)
                .Select(x => x.ug)
                .FirstOrDefaultAsync();

            if (ug != null)
                return ug.UserGroupId;

            var i = 0;
            string uniqueGroupName;

            do
            {
                // Tries AdminGroup, then AdminGroup_1, AdminGroup_2 and so on. Example: with
                // AdminGroup and AdminGroup_1 taken, the checks at i = 0 and 1 fail and
                // AdminGroup_2 is chosen.
                uniqueGroupName = "AdminGroup" + (i == 0 ? string.Empty : $"_{i}");
                i++;
            }
            while (await Context.UserGroups.AnyAsync(ug => ug.Name == uniqueGroupName));

            var newGroup = new UserGroup()
            {
                Name = uniqueGroupName,
                Key = Guid.NewGuid().ToString(),
                OwnerUserId = userId
            };

            Context.UserGroups.Add(newGroup);

            // Linked by navigation so the single SaveChangesAsync inserts the group first and sets
            // the access right's UserGroupId.
            var userGroupAccessRight = new UserGroupAccessRight()
            {
                UserGroup = newGroup,
                AccessRightId = AdminAccessRightId
            };

            Context.UserGroupAccessRights.Add(userGroupAccessRight);

            await Context.SaveChangesAsync();

            return newGroup.UserGroupId;
        }
    }
}
