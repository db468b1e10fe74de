/*
 * Applies a batch of insert, update, delete and truncate instructions to tables in the
 * variablelist schema, and reads shared variable list permissions, user settings and group links
 * through the EF context. Each write instruction first checks that the caller's user group is
 * linked to the target list by name. It then builds one T-SQL batch wrapped in its own transaction
 * and runs it on a new SqlClient connection through WriteWithCapacityRetryAsync. Inserted ids and
 * affected row counts are collected across instructions and returned together.
 * UpdateVariableListDBObjectIDsAsync is awaited once before any instruction runs.
 */
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public partial class SharedVariableListRepository : Repository<SharedVariableList>
{
    /// <summary>
    /// Save User SharedVariableList Data
    /// </summary>
    /// <param name="instructionSet">The InstructionSet</param>
    /// <param name="userGroupKey">The key of the <see cref="UserGroup"/> to use</param>
    /// <param name="userGroupId">The id of the <see cref="UserGroup"/> to use</param>
    /// <exception cref="InvalidOperationException">Thrown when the user group has no access to a list</exception>
    public async Task<(List<(string name, int id)> insertedRecordIds, int updatedRecordsCount)> SaveUserSharedVariableListDataAsync(ObdenixHUBDataInstructionSet instructionSet, string userGroupKey = null, int? userGroupId = null)
    {

    
        await UpdateVariableListDBObjectIDsAsync();

		// Each entry pairs the list name with the id of the row inserted into it, so several
		// inserts into one list add several entries.
		var insertedRecordIds = new List<(string name, int id)>();
		var updatedRecordsCount = 0;
// Each instruction commits in its own transaction, so when a later one throws, the earlier ones
// stay written and nothing is returned.
foreach (var instruction in instructionSet.ListInstructions)
        {
            // The group matches either by id or by key, with the key and list name compared
            // case-insensitively. The group lookup runs again for every instruction.
            if (!(await Context.UserGroups.Include(p => p.UserGroupSharedVariableLists).ThenInclude(p => p.SharedVariableList)
                    .Where(p => (userGroupId != null && p.UserGroupId == userGroupId) || (userGroupKey.IsNotNullOrEmpty() && p.Key.ToLower() == userGroupKey.ToLower()))
                    .FirstOrDefaultAsync()).UserGroupSharedVariableLists.Any(p => p.SharedVariableList.Name.ToLower() == instruction.DataSourceName.ToLower()))
            {
                throw new InvalidOperationException("You do not have access to " + instruction.DataSourceName + " table");
            }
			// For Insert or Update with {Name: "abc", Qty: 5}, this yields [("Name", 3)];
			// non-string values are skipped, and Delete or Truncate yields an empty list.
			var stringValues = instruction.Data != null && (instruction.OpCode == ObdenixHUBDataListInstructionType.Insert || instruction.OpCode == ObdenixHUBDataListInstructionType.Update)
				? instruction.Data.Where(kv => kv.Value is string).Select(kv => (kv.Key, ((string)kv.Value).Length)).ToList()
				: new List<(string name, int length)>();

			// The connection is disposed at the end of each loop iteration because of the await
			// using.
			await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var commandStringBuilder = new StringBuilder();

            // If any statement fails, the CATCH block rolls back and THROW rethrows the error, so
            // it reaches the caller as a SqlException.
            commandStringBuilder.AppendLine("BEGIN TRANSACTION");
            commandStringBuilder.AppendLine("BEGIN TRY");

            if (instruction.OpCode == ObdenixHUBDataListInstructionType.Insert)
            {
                commandStringBuilder.AppendLine("DECLARE @InsertedRecordId INT");
                // Columns come from Data.Keys and values from Data.Values of the same dictionary,
                // which enumerate in matching order, so each value lines up with its column.
                commandStringBuilder.AppendLine($"INSERT INTO variablelist.{DataTableHelper.QuoteIdentifier(instruction.DataSourceName)} (");
                var keys = instruction.Data.Keys.ToList();
                foreach (var key in keys)
                {
                    var separator = ",";
                    // The last key gets no separator, so keys A, B, C give "A, B, C " inside the
                    // parentheses.
                    if (keys.IndexOf(key) == keys.Count - 1)
                    {
                        separator = "";
                    }

                    commandStringBuilder.Append($"{DataTableHelper.QuoteIdentifier(key)}{separator} ");
                }

                commandStringBuilder.Append(")");

                commandStringBuilder.AppendLine(" VALUES (");
                var values = instruction.Data.Values.ToList();
                var counter = -1;
                foreach (var value in values)
                {
                    counter++;
                    var separator = ",";
                    if (counter == values.Count - 1)
                    {
                        separator = "";
                    }

                    // DataTableHelper.GetSqlValue writes each value into the SQL text; the comma
                    // logic matches the column list above.
                    commandStringBuilder.Append($"{DataTableHelper.GetSqlValue(value)}{separator}");
                }

                commandStringBuilder.Append(")");
                commandStringBuilder.AppendLine("");
                // @InsertedRecordId is declared INT, so the value selected after the batch comes
                // back as an int and the (int) cast at the scalar read unboxes it.
                commandStringBuilder.AppendLine("SET @InsertedRecordId = SCOPE_IDENTITY();");
            }

			if (instruction.OpCode == ObdenixHUBDataListInstructionType.Update)
            {
                // The SET list pairs keys[counter] with the value at the same position. For {A: 1,
                // B: 2}, this gives A=1,B=2.
                commandStringBuilder.AppendLine($"UPDATE variablelist.{DataTableHelper.QuoteIdentifier(instruction.DataSourceName)} SET ");

                var keys = instruction.Data.Keys.ToList();
                var values = instruction.Data.Values.ToList();
                var counter = -1;
                foreach (var value in values)
                {
                    counter++;
                    var separator = ",";
                    if (counter == values.Count - 1)
                    {
                        separator = "";
                    }

                    commandStringBuilder.Append($"{DataTableHelper.QuoteIdentifier(keys[counter])}={DataTableHelper.GetSqlValue(value)}{separator}");
                }

                // The row is chosen by its ID column, taken from the instruction's LineNumber.
                commandStringBuilder.Append($" WHERE ID = {instruction.LineNumber}");
                commandStringBuilder.AppendLine("");
            }

            if (instruction.OpCode == ObdenixHUBDataListInstructionType.Delete)
            {
                commandStringBuilder.AppendLine($"DELETE FROM variablelist.{DataTableHelper.QuoteIdentifier(instruction.DataSourceName)} ");
                // Delete uses the same ID = LineNumber match as Update.
                commandStringBuilder.Append($" WHERE ID = {instruction.LineNumber}");
                commandStringBuilder.AppendLine("");
            }

            if (instruction.OpCode == ObdenixHUBDataListInstructionType.Truncate)
            {
                // This form of the name goes inside single-quoted strings passed to OBJECT_ID,
                // IDENT_CURRENT and DBCC CHECKIDENT.
                var tableName = "[variablelist]." + DataTableHelper.QuoteIdentifierForLiteral(instruction.DataSourceName);

                // SQL Server refuses TRUNCATE on a table that a foreign key references, so such
                // tables are emptied with DELETE instead, which leaves the identity counter
                // untouched.
                commandStringBuilder.AppendLine($"IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE referenced_object_id = OBJECT_ID('{tableName}'))");
                commandStringBuilder.AppendLine($"    DELETE FROM variablelist.{DataTableHelper.QuoteIdentifier(instruction.DataSourceName)};");
                commandStringBuilder.AppendLine("ELSE");
                commandStringBuilder.AppendLine("BEGIN");
                // TRUNCATE resets the identity, so the current value is read first and reseeded
                // after. With IDENT_CURRENT 41, the next row inserted after the truncate gets id
                // 42 instead of restarting.
                commandStringBuilder.AppendLine($"    DECLARE @CurrentIdentity BIGINT = IDENT_CURRENT('{tableName}') + 1;");
                commandStringBuilder.AppendLine($"    TRUNCATE TABLE variablelist.{DataTableHelper.QuoteIdentifier(instruction.DataSourceName)};");
                commandStringBuilder.AppendLine($"    DBCC CHECKIDENT('{tableName}', RESEED, @CurrentIdentity);");
                commandStringBuilder.AppendLine("END");
                commandStringBuilder.AppendLine("");
            }


            commandStringBuilder.AppendLine("");
            commandStringBuilder.AppendLine("COMMIT");
            commandStringBuilder.AppendLine("END TRY");
            commandStringBuilder.AppendLine("BEGIN CATCH");
            commandStringBuilder.AppendLine("ROLLBACK;");
            commandStringBuilder.AppendLine("THROW;");
            commandStringBuilder.AppendLine("END CATCH");

            // The SELECT sits after END CATCH, so it is reached only when the TRY block did not
            // throw, and it is the single result ExecuteScalarAsync reads.
            if (instruction.OpCode == ObdenixHUBDataListInstructionType.Insert)
            {
                commandStringBuilder.AppendLine("SELECT @InsertedRecordId AS InsertedRecordId");
            }

			var sql = commandStringBuilder.ToString();
			await using var command = new SqlCommand(sql, conn);

			// The write runs inside a delegate handed to WriteWithCapacityRetryAsync, along with
			// the list name and the string lengths. Insert adds the scalar id, and every other
			// opcode adds the affected row count from ExecuteNonQueryAsync.
			await WriteWithCapacityRetryAsync(instruction.DataSourceName, stringValues, async () =>
			{
				if (instruction.OpCode == ObdenixHUBDataListInstructionType.Insert)
				{
					insertedRecordIds.Add((instruction.DataSourceName, (int)await command.ExecuteScalarAsync()));
				}
				else
				{
					updatedRecordsCount += await command.ExecuteNonQueryAsync();
				}
			}).ConfigureAwait(false);

			// Processed is set only after the write delegate completes, so an instruction that
			// throws stays unmarked.
			instruction.Processed = true;
        }

        // Updates, deletes and truncates all add to the single count, so it is not split by
        // opcode.
        return (insertedRecordIds, updatedRecordsCount);
    }

    #region Permissions


    /// <summary>
    /// Get SharedVariableList permissions
    /// </summary>
    public async Task<SharedVariableListPermissions> GetVariableListPermissionsAsync(int sharedVariableListId, int userGroupId)
    {
        // Returns null when the group has no permissions for the list, and throws if more than one
        // row matches. The list, its group links and their groups are loaded along with the column
        // permissions.
        return
            await Context.SharedVariableListPermissions
                .Include(x => x.UserGroupSharedVariableList)
                .ThenInclude(x => x.SharedVariableList)
                .ThenInclude(x => x.UserGroupSharedVariableLists)
                .ThenInclude(x => x.UserGroup)
                .Include(x => x.ColumnPermissions)
                .Where(x => x.UserGroupSharedVariableList.SharedVariableListId == sharedVariableListId)
                .Where(x => x.UserGroupSharedVariableList.UserGroupId == userGroupId)
                .SingleOrDefaultAsync();
    }

    /// <summary>
    /// Get SharedVariableList permissions
    /// </summary>
    public async Task<List<SharedVariableListPermissions>> GetVariableListPermissionsByUserGroupAsync(int userGroupId)
    {
        // Returns an empty list when the group has no permission rows; each entry carries the same
        // related data as the single-list lookup.
        return
            await Context.SharedVariableListPermissions
                .Include(x => x.UserGroupSharedVariableList)
                .ThenInclude(x => x.SharedVariableList)
                .ThenInclude(x => x.UserGroupSharedVariableLists)
                .ThenInclude(x => x.UserGroup)
                .Include(x => x.ColumnPermissions)
                .Where(x => x.UserGroupSharedVariableList.UserGroupId == userGroupId)
                .ToListAsync();
    }

    /// <summary>
    /// Get VariableList User Settings
    /// </summary>
    public async Task<SharedVariableListUserSettings> GetVariableListUserSettingsAsync(int sharedVariableListId, int userId)
    {
        // Matches on the list id and user id through the navigations and returns null when the
        // user has no saved settings for the list.
        return
            await Context.SharedVariableListUserSettings
                .Include(x => x.SharedVariableList)
                .Include(x => x.User)
                .Where(x => x.SharedVariableList.SharedVariableListId == sharedVariableListId)
                .Where(x => x.User.UserId ==  userId)
                .SingleOrDefaultAsync();
    }

    #endregion

    /// <summary>
    /// Get the SharedVariableList
    /// </summary>
    /// <param name="id">Shared variable list ID</param>
    public async Task<SharedVariableList> GetSharedVariableListAsync(int id)
    {
        // Loads the list with its group links and their groups, or returns null when no list has
        // this id.
        return await Context.SharedVariableLists
            .Include(x => x.UserGroupSharedVariableLists)
            .ThenInclude(x => x.UserGroup)
            .Where(x => x.SharedVariableListId == id)
            .SingleOrDefaultAsync();
    }

    /// <summary>
    /// Get User Group SharedVariableList
    /// </summary>
    public async Task<UserGroupSharedVariableList> GetUserGroupSharedVariableListAsync(int sharedVariableListID , int userGroupId)
    {
        // Returns the link row between the list and the group, or null when the group is not
        // linked to it.
        return
            await Context.UserGroupSharedVariableLists
                .Where(x => x.SharedVariableListId == sharedVariableListID)
                .Where(x => x.UserGroupId == userGroupId)
                .SingleOrDefaultAsync();
    }

    /// <summary>
    /// Check if user group has permission for given variable list data source
    /// </summary>
    public async Task<bool> CheckUserGroupSharedVariableListAsync(string sharedVariableName, int userGroupId)
    {
        // Matches the group by id only and compares list names case-insensitively, the same test
        // the save loop applies before each write.
        return (await Context.UserGroups.Include(p => p.UserGroupSharedVariableLists).ThenInclude(p => p.SharedVariableList)
            .Where(p => p.UserGroupId == userGroupId)
            .FirstOrDefaultAsync()).UserGroupSharedVariableLists.Any(p => p.SharedVariableList.Name.ToLower() == sharedVariableName.ToLower());
    }

}
