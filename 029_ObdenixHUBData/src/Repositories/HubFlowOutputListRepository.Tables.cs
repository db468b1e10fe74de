/*
 * Manages the SQL Server tables in the flowlist schema that hold hub flow output lists, along with
 * their registration rows in dbo.HubFlowOutputLists. Table creation, deletion and truncation are
 * each sent as one T-SQL batch inside a transaction whose CATCH block rolls back and rethrows.
 * These batches run on their own SqlConnection built from _connectionString rather than through
 * the EF Context. Deletion and truncation first check that the table name is visible through the
 * user-group or user list query, and throw a localized exception if it is not. A resync step
 * rebuilds the stored object IDs and names from the catalog, and schema reads turn column defaults
 * back into typed values.
 */
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
{
    /// <summary>
    /// Creates the physical table and its registration row in one transaction, so a failure in
    /// either one rolls back both, and then resyncs the stored object IDs.
    /// </summary>
    public async Task CreateNewTableAsync(string listName, int hubFlowId, List<HubFlowOutputListColumnData> columns)
    {
        await using SqlConnection conn = new(_connectionString);
        await conn
            .OpenAsync()
            .ConfigureAwait(false);

        // A GUID with its dashes removed and upper-cased adds 32 hex characters, so "Orders"
        // becomes "Orders-" plus 32 hex digits. Creating the same list name again therefore gives
        // a new table name each time.
        string tableName = $"{listName}-{Guid.NewGuid().ToString().ToUpper().Replace("-", "")}";

        StringBuilder sb = new();
        sb.AppendLine("BEGIN TRANSACTION");
        sb.AppendLine("BEGIN TRY");
        sb.AppendLine($"CREATE TABLE [flowlist].{DataTableHelper.QuoteIdentifier(tableName)}(");
        // PB_ID_ is an identity that starts at 1 and steps by 1, and it becomes the clustered
        // primary key; each user column below begins with a comma so it follows this column.
        sb.AppendLine("[PB_ID_] [bigint] IDENTITY(1,1) NOT NULL");
        foreach (HubFlowOutputListColumnData c in columns)
        {
            string def = "DEFAULT ";
            def += DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(c.Type);

            // Every user column is NOT NULL with a type-specific default, so an insert that leaves
            // a column out still succeeds; string columns use DefaultFlowListStringLength.
            sb.AppendLine($",{DataTableHelper.QuoteIdentifier(c.Name)} {DataTableHelper.GetSqlServerColumnTypeDefinition(c.Type, DefaultFlowListStringLength)} NOT NULL {def}");
        }
        // The constraint name is bracketed by hand, doubling any "]" so the name still ends at the
        // closing bracket.
        sb.AppendLine($"CONSTRAINT [PK_{tableName.Replace("]", "]]")}] PRIMARY KEY CLUSTERED");
        sb.AppendLine("([PB_ID_] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");
        sb.AppendLine(") ON [PRIMARY]");

        sb.AppendLine("DECLARE @ObjectID INT");
        // OBJECT_ID is resolved inside the same transaction, so the new table's ID is already
        // visible to the insert that follows.
        sb.AppendLine($"SET @ObjectID = OBJECT_ID(N'[flowlist].{DataTableHelper.QuoteIdentifierForLiteral(tableName)}')");

        // The list name travels as the @DataName parameter, while the integer hubFlowId is written
        // straight into the SQL text.
        sb.AppendLine($"INSERT INTO [dbo].[HubFlowOutputLists] ([OutputListDBObjectID], [DataName], [HubFlowID]) VALUES (@ObjectID, @DataName, {hubFlowId})");

        sb.AppendLine("COMMIT");
        sb.AppendLine("END TRY");
        sb.AppendLine("BEGIN CATCH");
        sb.AppendLine("ROLLBACK;");
        sb.AppendLine("THROW;");
        sb.AppendLine("END CATCH");

        string query = sb.ToString();

        await using SqlCommand command = new(query, conn);
        command.Parameters.AddWithValue("@DataName", listName);

        await command.ExecuteNonQueryAsync().ConfigureAwait(false);

        //we do this, because in some cases, the OutputListDBObjectId does not get updated correctly (i.e. is not the same as in dbo.Objects)!?
        await UpdateHubFlowOutputListDBObjectIDsAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true after the batch runs and throws when the user group has no table with this name
    /// (ignoring case), so it never returns false.
    /// </summary>
    public async Task<bool> DeleteTableAsync(int hubFlowOutputListID, string tableName, int userGroupId)
    {
        if (await GetUserGroupHubFlowOutputListsQuery(userGroupId).AnyAsync(p => p.DbObjectName!.ToLower() == tableName.ToLower()).ConfigureAwait(false))
        {

            await using SqlConnection conn = new(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);
            StringBuilder sb = new();
            sb.AppendLine("BEGIN TRANSACTION");
            sb.AppendLine("BEGIN TRY");
            // Settings rows that refer to the list are deleted before the list row itself, and the
            // table is dropped last, all in the same transaction.
            sb.AppendLine($"DELETE FROM [dbo].[HubFlowOutputListColumnUserSettings] WHERE [HubFlowOutputListID] = {hubFlowOutputListID};");
            sb.AppendLine($"DELETE FROM [dbo].[HubFlowOutputListUserSettings] WHERE [HubFlowOutputListID] = {hubFlowOutputListID};");
            sb.AppendLine($"DELETE FROM [dbo].[HubFlowOutputLists] WHERE [HubFlowOutputListID] = {hubFlowOutputListID}");

            sb.AppendLine($"DROP TABLE flowlist.{DataTableHelper.QuoteIdentifier(tableName)}");

            sb.AppendLine("COMMIT");
            sb.AppendLine("END TRY");
            sb.AppendLine("BEGIN CATCH");
            sb.AppendLine("ROLLBACK;");
            sb.AppendLine("THROW;");
            sb.AppendLine("END CATCH");

            string query = sb.ToString();

            await using SqlCommand command = new(query, conn);
            await command.ExecuteNonQueryAsync().ConfigureAwait(false);

            await conn.CloseAsync().ConfigureAwait(false);

            return true;
        }

        // The localized message takes the table name as its argument.
        throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));

    }

    /// <summary>
    /// The visibility check here goes through the user's lists, not the user group's; if the name
    /// is not found it throws before any SQL runs.
    /// </summary>
    public async Task<bool> DeleteTableAllDataAsync(string tableName, int userId)
    {
        if (!await GetUserHubFlowOutputListsQuery(userId).AnyAsync(p => p.DbObjectName!.ToLower() == tableName.ToLower()).ConfigureAwait(false))
        {
            throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
        }

        await using SqlConnection conn = new(_connectionString);
        await conn.OpenAsync().ConfigureAwait(false);

        StringBuilder sb = new();
        sb.AppendLine("BEGIN TRANSACTION");
        sb.AppendLine("BEGIN TRY");
        // TRUNCATE resets the identity to its seed, so the current value is read first and the
        // identity is reseeded to one above it. If the last value issued was 41, the reseed is 42
        // and the next row after the truncate gets 42 instead of starting again at 1.
        sb.AppendLine($"DECLARE @CurrentIdentity INT = IDENT_CURRENT('[flowlist].{DataTableHelper.QuoteIdentifierForLiteral(tableName)}');");
        sb.AppendLine("SET @CurrentIdentity = @CurrentIdentity + 1;");
        sb.AppendLine($"TRUNCATE TABLE flowlist.{DataTableHelper.QuoteIdentifier(tableName)}");
        sb.AppendLine($"DBCC CHECKIDENT('[flowlist].{DataTableHelper.QuoteIdentifierForLiteral(tableName)}', RESEED, @CurrentIdentity);");
        sb.AppendLine("COMMIT");
        sb.AppendLine("END TRY");
        sb.AppendLine("BEGIN CATCH");
        sb.AppendLine("ROLLBACK;");
        sb.AppendLine("THROW;");
        sb.AppendLine("END CATCH");

        string query = sb.ToString();

        await using SqlCommand command = new(query, conn);
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);

        return true;
    }

    /// <summary>
    /// Resyncs the stored object IDs before the lookup, then returns null if the list ID is not
    /// among the user's lists.
    /// </summary>
    public async Task<HubFlowOutputList?> GetUserHubFlowOutputListAsync(int hubFlowOutputListID, int userId)
    {
        await UpdateHubFlowOutputListDBObjectIDsAsync().ConfigureAwait(false);

        return await GetUserHubFlowOutputListsQuery(userId).FirstOrDefaultAsync(p => p.HubFlowOutputListId == hubFlowOutputListID).ConfigureAwait(false);
    }


    /// <summary>
    /// Runs three UPDATEs in one batch, without a transaction, and their order matters. Step 1
    /// fills in missing names from the stored IDs. Step 2 looks up the ID again from the stored
    /// name when the stored ID no longer names an object or points outside flowlist. Step 3
    /// rewrites names that disagree with a valid flowlist ID.
    /// </summary>
    private async Task UpdateHubFlowOutputListDBObjectIDsAsync()
    {
        await using SqlConnection conn = new(_connectionString);
        await conn
            .OpenAsync()
            .ConfigureAwait(false);

        StringBuilder sb = new();

        //1) HubFlowOutputList with OutputListDBObjectName == null, but OutputListDBObjectID set
        sb.AppendLine("UPDATE [dbo].[HubFlowOutputLists] SET [OutputListDBObjectName] = OBJECT_SCHEMA_NAME(OutputListDBObjectID) + '.' + OBJECT_NAME(OutputListDBObjectID) WHERE [OutputListDBObjectName] IS NULL ");

        sb.AppendLine();

        //2) HubFlowOutputLists with wrong IDs
        sb.AppendLine("UPDATE [dbo].[HubFlowOutputLists] SET [OutputListDBObjectID] = OBJECT_ID([OutputListDBObjectName]) WHERE OBJECT_NAME([OutputListDBObjectID]) IS NULL OR(OBJECT_SCHEMA_NAME(OutputListDBObjectID) <> 'flowlist')");

        sb.AppendLine();

        //3) HubFolwOutputLists in flowlist with wrong names
        sb.AppendLine("UPDATE [dbo].[HubFlowOutputLists] SET [OutputListDBObjectName] = OBJECT_SCHEMA_NAME(OutputListDBObjectID) + '.' +  OBJECT_NAME(OutputListDBObjectID) WHERE OBJECT_NAME([OutputListDBObjectID]) IS NOT NULL AND OBJECT_SCHEMA_NAME(OutputListDBObjectID) = 'flowlist' AND ([OutputListDBObjectName] IS NULL OR [OutputListDBObjectName] <> OBJECT_SCHEMA_NAME(OutputListDBObjectID) + '.' + OBJECT_NAME(OutputListDBObjectID))");

        string query = sb.ToString();

        await using SqlCommand cmd = new(query, conn);
        // The scalar result is thrown away; the call is only there to run the updates.
        await cmd.ExecuteScalarAsync().ConfigureAwait(false);
    }


    /// <summary>
    /// Removes the hub flow output lists with the given name from the database.
    /// </summary>
    /// <param name="listName"></param>
    /// <param name="hubFlowId"></param>
    public async Task RemoveHubFlowOutputListAsync(string listName, int hubFlowId, int userGroupId)
    {
        // Every list of the flow whose DataName matches, ignoring case, is removed. Each removal
        // runs in its own transaction, so if one throws, the lists already removed stay removed
        // and the rest are left untouched.
        var flowLists = await Context.HubFlowOutputLists.Where(l => l.HubFlowId == hubFlowId && l.DataName.ToLower() == listName.ToLower()).ToListAsync().ConfigureAwait(false);

        foreach (var fl in flowLists)
        {
            await DeleteTableAsync(fl.HubFlowOutputListId, fl.DbObjectName, userGroupId).ConfigureAwait(false);
        }
    }

    public async Task RemoveHubFlowOutputListAsync(int hubFlowOutputListId, int userGroupId)
    {
        // SingleAsync throws when no list has this ID.
        var flowList = await Context.HubFlowOutputLists.Where(l => l.HubFlowOutputListId == hubFlowOutputListId).SingleAsync().ConfigureAwait(false);

        await DeleteTableAsync(hubFlowOutputListId, flowList.DbObjectName, userGroupId).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the table's columns from INFORMATION_SCHEMA and returns one entry per column, PB_ID_
    /// included. DefaultValue is set only for bit, float and nvarchar defaults in the forms it
    /// recognizes.
    /// </summary>
    public async Task<IEnumerable<SharedVariableListSchemaColumnData>> GetHubFlowOutputListSchemaData(int hubFlowOutputListID)
    {
        await using SqlConnection conn = new(_connectionString);
        await conn.OpenAsync().ConfigureAwait(false);

        StringBuilder sb = new();
        sb.AppendLine("SELECT COLUMN_NAME, DATA_TYPE, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS");
        sb.AppendLine("    WHERE TABLE_SCHEMA = 'flowlist'");
        sb.AppendLine($"     AND TABLE_NAME = (SELECT DBObjectName FROM HubFlowOutputLists WHERE HubFlowOutputListID = {hubFlowOutputListID})");

        string query = sb.ToString();

        await using SqlCommand cmd = new(query, conn);
        await using SqlDataReader reader = await cmd.ExecuteReaderAsync();
        var data = new List<SharedVariableListSchemaColumnData>();

        while (reader.Read())
        {
            string columnName = (string)reader["COLUMN_NAME"];
            string dataType = (string)reader["DATA_TYPE"];

            // COLUMN_DEFAULT comes back as DBNull when a column has no default, and the "as
            // string" cast turns that into null.
            string? defaultValue = reader["COLUMN_DEFAULT"] as string;

            SharedVariableListSchemaColumnData col = new()
            {
                Name = columnName,
            };

            if (defaultValue is not null)
            {
                // Bit defaults appear as "((1))" or "(1)", and the character just after the
                // parentheses decides the value; for example "((0))" gives false.
                if (dataType.Equals("bit", StringComparison.OrdinalIgnoreCase) && defaultValue.StartsWith("((") && defaultValue.EndsWith("))"))
                {
                    col.DefaultValue = defaultValue[2] == '1';
                }
                else if (dataType.Equals("bit", StringComparison.OrdinalIgnoreCase) && defaultValue.StartsWith("(") && defaultValue.EndsWith(")"))
                {
                    col.DefaultValue = defaultValue[1] == '1';
                }
                else if (dataType.Equals("float", StringComparison.OrdinalIgnoreCase) && defaultValue.StartsWith("((") && defaultValue.EndsWith("))"))
                {
                    // For example "((2.5))" is trimmed to "2.5" and parsed as 2.5; if parsing
                    // fails, DefaultValue stays unset.
                    defaultValue = defaultValue.TrimStart('(').TrimEnd(')');
                    if (double.TryParse(defaultValue, out var d))
                    {
                        col.DefaultValue = d;
                    }
                }
                else if (dataType.Equals("nvarchar", StringComparison.OrdinalIgnoreCase) && defaultValue.StartsWith("(N'") && defaultValue.EndsWith("')"))
                {
                    //cut the characters '(N'' and '')' 
                    defaultValue = defaultValue.Remove(defaultValue.Length - 2).Remove(0, 3);
                    //undo doubling of ' character
                    defaultValue = defaultValue.Replace("''", "'");
                    // For example (N'it''s') is first cut to it''s and then becomes it's.
                    col.DefaultValue = defaultValue;
                }
            }

            data.Add(col);
        }

        return data;
    }

    public async Task<DataTable> GetHubFlowOutputListDataAsync(string userGroupKey,
                                                               string name,
                                                               int? listId,
                                                               bool isAscendingOrder,
                                                               int? maxRows,
                                                               VariableListFilterOptionModel? filterOptionModel,
                                                               int? skipRows = default)
    {
        // Forwards to GetDataTableAsync, where userGroupKey moves from the first argument to the
        // fifth.
        return await GetDataTableAsync(name, listId, isAscendingOrder, maxRows, userGroupKey, filterOptionModel, skipRows).ConfigureAwait(false);
    }

    public async Task AddColumnUserSettings(SharedVariableListColumnUserSettings columnSettings)
    {
        // Only starts tracking the entity in the context; nothing reaches the database until the
        // context's changes are saved.
        await Context.AddAsync(columnSettings).ConfigureAwait(false);
    }
}
