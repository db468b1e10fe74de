/*
 * Handles data access for flow output lists. It uses Entity Framework queries for the lists, the
 * per-user and per-column settings, and the user group → project → flow → list graph. It also
 * opens its own SQL connections to read the physical tables in the flowlist schema. Which lists a
 * caller may reach is decided by the user-group assignments of the flow's project. The overloads
 * with a summary comment hand their work on to other members of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using Serilog;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
    {
        /// <summary>
        /// Column that the structure query orders by, so a flowlist table without it makes that
        /// query fail; it is public so other code can refer to the same name.
        /// </summary>
        public const string InternalIdColName = "PB_ID_";

        private const int DefaultFlowListStringLength = 255;

        /// <summary>
        /// Copied from the context once, so that each raw SqlConnection reaches the same database
        /// as Entity Framework, but on its own connection rather than the context's.
        /// </summary>
        private string _connectionString;

        public HubFlowOutputListRepository(ObdenixHubDataBaseContext context) : base(context)
        {
            _connectionString = Context.Database.GetDbConnection().ConnectionString;
        }

        /// <summary>
        /// The output lists the user may see: those of flows whose project is assigned to a user
        /// group the user belongs to.
        /// </summary>
        private IQueryable<HubFlowOutputList> GetUserHubFlowOutputListsQuery(int userId)
            => Context.HubFlowOutputLists.Where(l => l.HubFlow.HubFlowProject.UserGroupHubFlowProjects.Any(p => p.UserGroup.UserGroupUsers.Any(u => u.UserId == userId)));

        /// <summary>The output lists of flows whose project is assigned to the user group.</summary>
        private IQueryable<HubFlowOutputList> GetUserGroupHubFlowOutputListsQuery(int userGroupId)
            => Context.HubFlowOutputLists.Where(l => l.HubFlow.HubFlowProject.UserGroupHubFlowProjects.Any(p => p.UserGroupId == userGroupId));

        /// <summary>
        /// Passes this repository's context to the helper and returns the helper's summary
        /// unchanged.
        /// </summary>
        public async Task<ListColumnShrinkHelper.ShrinkSummary> ShrinkOutputListColumnsForProjectAsync(string applicationId)
        {
            return await ListColumnShrinkHelper.ShrinkFlowListColumnsForProjectAsync(Context, applicationId).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a DataTable holding only the columns of the list's table, with no rows. The
        /// ownership check matches DbObjectName case-insensitively among the output lists of the
        /// group's projects. If groupId is null, the check stays false and the method always
        /// throws. tableName is used only in the error message.
        /// </summary>
        private async Task<DataTable> GetDataTableStructureAsync(string tableName, string dbObjectName, int? groupId = null)
        {
            var doesUserOwnTable = false;

            if (groupId != null)
            {
                doesUserOwnTable = await GetUserGroupHubFlowOutputListsQuery((int)groupId).AnyAsync(p => p.DbObjectName.ToUpper().Equals(dbObjectName.ToUpper())).ConfigureAwait(false);
            }

            if (!doesUserOwnTable)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
            }

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            // WHERE 1 = 0 makes the query return no rows, but the reader still carries the result
            // schema, so Load builds the columns alone. dbObjectName is spliced into the SQL text,
            // which is why it goes through QuoteIdentifier.
            var sqlCmd = $"SELECT * FROM flowlist.{DataTableHelper.QuoteIdentifier(dbObjectName)} WHERE 1 = 0 ORDER BY {InternalIdColName} Desc";
            await using var cmd = new SqlCommand(sqlCmd, conn);
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            var dataTable = new DataTable();
            dataTable.Load(reader);

            return dataTable;
        }

        /// <summary>
        /// Loads the list together with its flow, the flow's project, and the project's group
        /// assignments and groups, so callers can check access. Returns null when the ID is
        /// unknown.
        /// </summary>
        public async Task<HubFlowOutputList> GetHubFlowOutputListAsync(int id)
        {
            return await Context.HubFlowOutputLists
                           .Include(x => x.HubFlow)
                           .ThenInclude(x => x.HubFlowProject)
                           .ThenInclude(x => x.UserGroupHubFlowProjects)
                           .ThenInclude(x => x.UserGroup)
                           .SingleOrDefaultAsync(x => x.HubFlowOutputListId == id)
                           .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when the user has no settings for the list, and throws if more than one row
        /// matches the pair.
        /// </summary>
        public async Task<HubFlowOutputListUserSettings> GetHubFlowOutputListUserSettings(int hubFlowOutputListID, int userId)
        {
            return await Context.HubFlowOutputListUserSettings
                .Include(x => x.HubFlowOutputList)
                .Include(x => x.User)
                .Where(x => x.HubFlowOutputList.HubFlowOutputListId == hubFlowOutputListID)
                .Where(x => x.User.UserId == userId)
                .SingleOrDefaultAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the column settings of every user for the list; they are not filtered by user.
        /// </summary>
        public async Task<List<HubFlowOutputListColumnUserSettings>> GetHubFlowOutputListColumnUserSettings(int hubFlowOutputListId)
        {
            return await Context.HubFlowOutputListColumnUserSettings
                .Include(x => x.HubFlowOutputList)
                .Where(x => x.HubFlowOutputList.HubFlowOutputListId == hubFlowOutputListId)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the setting of one column for one user, or null; SingleOrDefault throws if that
        /// triple occurs twice.
        /// </summary>
        public async Task<HubFlowOutputListColumnUserSettings> GetHubFlowOutputListColumnUserSettings(int hubFlowOutputListId, string column, int userId)
        {
            return await Context.HubFlowOutputListColumnUserSettings
                .Include(x => x.HubFlowOutputList)
                .SingleOrDefaultAsync(x => x.HubFlowOutputList.HubFlowOutputListId == hubFlowOutputListId && x.ColumnName == column && x.UserId == userId)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Uses FirstOrDefault, so duplicate settings rows are tolerated here, unlike in
        /// GetHubFlowOutputListUserSettings.
        /// </summary>
        public async Task<HubFlowOutputListUserSettings> GetOrCreateHubFlowOutputListUserSettings(int hubFlowOutputListId, int userId)
        {
            var variableListUserSettings = await Context.HubFlowOutputListUserSettings
                .Include(x => x.HubFlowOutputList)
                .Include(x => x.User)
                .Where(x => x.User != null && x.User.UserId == userId)
                .FirstOrDefaultAsync(x => x.HubFlowOutputList.HubFlowOutputListId == hubFlowOutputListId)
                .ConfigureAwait(false);

            if (variableListUserSettings == null)
            {
                // FindAsync gives null for an unknown user or list ID, and the new row is still
                // added with that null reference.
                variableListUserSettings = new HubFlowOutputListUserSettings
                {
                    RowsPerPage = -1,
                    User = await (Context.Users.FindAsync(userId).ConfigureAwait(false)),
                    HubFlowOutputList = await (Context.HubFlowOutputLists.FindAsync(hubFlowOutputListId).ConfigureAwait(false))
                };

                await Context.AddAsync(variableListUserSettings).ConfigureAwait(false);
                // The new settings are saved at once, so a second call for the same pair finds
                // them rather than creating another row.
                await Context.SaveChangesAsync().ConfigureAwait(false);
            }

            return variableListUserSettings;
        }

        /// <summary>
        /// Only starts tracking the entity; nothing is written until the caller saves the context.
        /// </summary>
        public async Task AddHubFlowOutputListColumnSettings(HubFlowOutputListColumnUserSettings columnSettings)
        {
            await Context.AddAsync(columnSettings).ConfigureAwait(false);
        }

        /// <summary>
        /// One page of a flow output list for the list view, filtered and sorted; handed on to
        /// <see cref="GetHubFlowOutputListEntriesAsync"/>.
        /// </summary>
        public Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> GetDataTableAsync(string tableName, int userId, int pageSize, int pageIndex, string filterParams, List<Tuple<string, bool>> sortingParams)
            => GetHubFlowOutputListEntriesAsync(userId, tableName, pageIndex, pageSize, filterParams, sortingParams);

        /// <summary>
        /// The rows of a flow output list, by name or ID, as the user group may read them; handed on
        /// to <see cref="GetOutputListDataTableAsync"/>.
        /// </summary>
        public Task<DataTable> GetDataTableAsync(string name, int? hubFlowOutputListId, bool isAscendingOrder, int? maxRows, string userGroupKey, VariableListFilterOptionModel filterOptionModel, int? skipRows = null)
            => GetOutputListDataTableAsync(isAscendingOrder, userGroupKey, hubFlowOutputListId, maxRows, skipRows, name, filterOptionModel);

        /// <summary>
        /// Brings the table of an existing output list of the flow to the given columns; handed on
        /// to <see cref="UpdateHubFlowOutputListDBStructure"/> (every output table has its ID column).
        /// </summary>
        public Task UpdateTableAsync(string listName, int hubFlowId, int userGroupId, List<HubFlowOutputListColumnData> columns)
            => UpdateHubFlowOutputListDBStructure(hubFlowId, listName, true, columns, userGroupId);

        /// <summary>
        /// Returns a count rather than a flag: 0 means the flow has no output list with that name,
        /// and values above 1 mean it has duplicates.
        /// </summary>
        public async Task<int> IsHubFlowOutputListAddedAsync(int flowId, string outputListName)
        {
            return await Context.HubFlowOutputLists.Where(l => l.HubFlowId == flowId && l.DataName.Equals(outputListName)).CountAsync().ConfigureAwait(false);
        }

        public async Task<List<HubFlowProject>> GetHubFlowOutputListsAsync(int userId)
        {
            // The DB object IDs are refreshed before the project graph is loaded, so the lists
            // returned carry current values.
            await UpdateHubFlowOutputListDBObjectIDsAsync().ConfigureAwait(false);

            // FirstOrDefault takes a single group membership, so for a user in several groups only
            // that one group's projects come back.
            var group = await Context.UserGroupUsers
                .Where(p => p.UserId == userId)
                .Include(p => p.UserGroup)
                .ThenInclude(p => p.UserGroupHubFlowProjects)
                .ThenInclude(p => p.HubFlowProject)
                .ThenInclude(p => p.HubFlows)
                .ThenInclude(p => p.HubFlowOutputLists)
                .FirstOrDefaultAsync().ConfigureAwait(false);

            // If the user belongs to no group, group is null and this line throws a
            // NullReferenceException.
            return group.UserGroup.UserGroupHubFlowProjects.Select(p => p.HubFlowProject).ToList();
        }

        public async Task<List<HubFlowProject>> GetHubFlowOutputListsByUserGroupAsync(string userGroupKey)
        {
            // Refreshes the DB object IDs first, as GetHubFlowOutputListsAsync does.
            await UpdateHubFlowOutputListDBObjectIDsAsync().ConfigureAwait(false);

            var group = await Context.UserGroups
                .Where(g => g.Key == userGroupKey)
                .Include(g => g.UserGroupHubFlowProjects)
                .ThenInclude(g => g.HubFlowProject)
                .ThenInclude(p => p.HubFlows)
                .ThenInclude(f => f.HubFlowOutputLists)
                .FirstOrDefaultAsync().ConfigureAwait(false);

            // An unknown group key leaves group null, and this line then throws a
            // NullReferenceException.
            return group.UserGroupHubFlowProjects.Select(p => p.HubFlowProject).ToList();
        }

        /// <summary>
        /// Reads the column metadata of the list's physical table from INFORMATION_SCHEMA rather
        /// than from the entity model.
        /// </summary>
        public async Task<List<HubFlowOutputListColumnData>> GetColumnsOfListAsync(int hubOutputListId)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            var sb = new StringBuilder();
            sb.AppendLine("SELECT COLUMN_NAME, DATA_TYPE, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS");
            sb.AppendLine("    WHERE TABLE_SCHEMA = 'flowlist'");
            // The table name comes from a subquery on the list's DBObjectName. hubOutputListId is
            // an int, so only digits are interpolated. An unknown ID makes the subquery null,
            // which matches no rows and yields an empty list.
            sb.AppendLine($"     AND TABLE_NAME = (SELECT DBObjectName FROM HubFlowOutputLists WHERE HubFlowOutputListID = {hubOutputListId})");

            var statementOutputListUserColumnSetting = sb.ToString();

            await using var cmd = new SqlCommand(statementOutputListUserColumnSetting, conn);
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            var result = new List<HubFlowOutputListColumnData>();
            while (reader.Read())
            {
                var columnName = (string)reader["COLUMN_NAME"];
                var dataType = (string)reader["DATA_TYPE"];
                var columnDefault = reader["COLUMN_DEFAULT"];

                var variableListColumnType = DataTableHelper.GetVariableListColumnType(dataType);
                // Columns whose SQL type the helper cannot map to a list column type are left out
                // of the result.
                if (variableListColumnType == null)
                {
                    continue;
                }

                var sharedVariableListColumnData = new HubFlowOutputListColumnData()
                {
                    Name = columnName,
                    Type = variableListColumnType.Value
                };
                result.Add(sharedVariableListColumnData);
            }

            return result;
        }
    }
}
