using System.Data;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Text;
using System.Security.Cryptography;

namespace Obdenix.HUB.Data.Repositories;

/// <summary>
/// The repository can handle all data directly in the database. <br />
/// Be careful with potential security risks!
/// </summary>
public partial class SharedVariableListRepository : Repository<SharedVariableList>
{
    #region SharedVariableListUserSettings

    /// <summary>
    /// Gets the column user settings [SharedVariableListColumnUserSettings] of a specific shared variable list
    /// </summary>
    /// <param name="sharedVariableListId">SharedVariableList ID</param>
    /// <param name="column">Column name</param>
    /// <param name="userId">User ID</param>
    /// <returns>The column user settings</returns>
    public async Task<SharedVariableListColumnUserSettings?> GetVariableListColumnUserSettingsAsync(int sharedVariableListId, string column, int userId)
    {
        // SingleOrDefault throws if more than one row matches the same list, column and user.
        return await Context.SharedVariableListColumnUserSettings
                            .Include(x => x.SharedVariableList)
                            .SingleOrDefaultAsync(x => x.SharedVariableList.SharedVariableListId == sharedVariableListId && x.ColumnName == column && x.UserId == userId)
                            .ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the column user settings [SharedVariableListColumnUserSettings] of a specific shared variable list
    /// </summary>
    /// <param name="sharedVariableListId">SharedVariableList ID</param>
    /// <param name="userId">User ID</param>
    /// <returns>The column user settings</returns>
    public async Task<List<SharedVariableListColumnUserSettings>> GetVariableListColumnUserSettingsAsync(int sharedVariableListId, int userId)
    {
        // The user-id filter requires a loaded User navigation. Rows with no user are excluded.
        return await Context.SharedVariableListColumnUserSettings
                            .Include(x => x.SharedVariableList)
                            .Where(x => x.SharedVariableList.SharedVariableListId == sharedVariableListId && x.User != null && x.User.UserId == userId)
                            .ToListAsync();
    }

    /// <summary>
    /// Gets the user settings of a shared variable list (options for pagination etc.)
    /// </summary>
    /// <param name="sharedVariableListId">SharedVariableList ID</param>
    /// <param name="userId">User ID</param>
    /// <returns>The user settings</returns>
    public async Task<SharedVariableListUserSettings> GetOrCreateVariableListUserSettingsAsync(int sharedVariableListId, int userId)
    {
        // The user filter comes before the list filter. FirstOrDefault is used rather than Single,
        // so if duplicates exist the first one is returned.
        var variableListUserSettings = await Context.SharedVariableListUserSettings
                                                    .Include(x => x.SharedVariableList)
                                                    .Include(x => x.User)
                                                    .Where(x => x.User != null && x.User.UserId == userId)
                                                    .FirstOrDefaultAsync(x => x.SharedVariableList.SharedVariableListId == sharedVariableListId);

        if (variableListUserSettings == null)
        {
            var user = await Context.Users.FindAsync(userId);
            var variableList = await Context.SharedVariableLists.FindAsync(sharedVariableListId);
            // FindAsync returns null when the user or list id does not exist. The null-forgiving
            // operators do not guard against that, so the save can fail on a missing reference.
            variableListUserSettings = new SharedVariableListUserSettings
            {
                User = user!,
                SharedVariableList = variableList!,
                RowsPerPage = -1
            };
            await Context.AddAsync(variableListUserSettings);
            // The new row is saved straight away, so the caller gets settings that are already
            // tracked and stored.
            await Context.SaveChangesAsync();
        }

        return variableListUserSettings;
    }

    /// <summary>
    /// Add a shared variable list column user settings
    /// </summary>
    /// <param name="columnSettings">ColumnSettings</param>
    public async Task AddVariableListColumnSettingsAsync(SharedVariableListColumnUserSettings columnSettings)
    {
        // This only stages the entity. The caller must call SaveChanges for it to be written.
        await Context.AddAsync(columnSettings).ConfigureAwait(false);
    }

    private Task EnsureStringColumnCapacityAsync(string physicalTable, IReadOnlyCollection<(string Column, int Value)> stringValues)
        => ListColumnGrowthHelper.EnsureStringColumnCapacityAsync(_connectionString, "variablelist", physicalTable, stringValues);

    /// <summary>
    /// Wraps a write call with pre-grow + on-error retry. Delegates to ListColumnGrowthHelper.
    /// </summary>
    private Task<T> WriteWithCapacityRetryAsync<T>(string physicalTable, IReadOnlyCollection<(string Column, int Value)> stringValues, Func<Task<T>> write)
        => ListColumnGrowthHelper.ExecuteWithCapacityRetryAsync<T>(_connectionString, "variablelist", physicalTable, stringValues, write);

    /// <summary>
    /// Non-generic overload of <see cref="WriteWithCapacityRetryAsync{T}"/>.
    /// </summary>
    private Task WriteWithCapacityRetryAsync(string physicalTable, IReadOnlyCollection<(string Column, int Value)> stringValues, Func<Task> write)
        => ListColumnGrowthHelper.ExecuteWithCapacityRetryAsync(_connectionString, "variablelist", physicalTable, stringValues, write);

    /// <summary>
    /// Updates the length of existing columns with string datatype.
    /// </summary>
    /// <param name="sharedVariableListID">SharedVariableList ID</param>
    /// <param name="tableName">TableName</param>
    /// <param name="newLengthsByColumn">new sizes for columns with string datatype.<br />key-> column name, value -> new column size (or null for unlimited)</param>
    public async Task UpdateColumnLengthsAsync(int sharedVariableListID, string tableName, IReadOnlyDictionary<string, int?> newLengthsByColumn)
    {
        foreach (var kvp in newLengthsByColumn)
        {
            await ListColumnGrowthHelper.SetStringColumnLengthAsync(
                _connectionString, "variablelist", tableName, kvp.Key, kvp.Value ?? -1).ConfigureAwait(false);
        }
    }

    public async Task<Dictionary<string, int>> GetColumnMaxCharLengthsAsync(int sharedVariableListID)
    {
        // This starts as an empty case-sensitive dictionary. Column names come back exactly as SQL
        // Server stores them.
        Dictionary<string, int> result = new List<string>()
            .Select(x => new { Key = x, Value = 0 })
            .ToDictionary(x => x.Key, x => x.Value);

        await using SqlConnection conn = new SqlConnection(_connectionString);
        await conn.OpenAsync();

        await using SqlCommand tableNameCmd = new SqlCommand(@$"SELECT Name FROM SharedVariableLists 
                                                                WHERE SharedVariableListID = {sharedVariableListID}", conn);
        var physicalTable = await tableNameCmd.ExecuteScalarAsync() as string;
        // An unknown list id, or a list with no name, returns the empty result without querying
        // any columns.
        if (string.IsNullOrEmpty(physicalTable)) return result;

        // This builds one SELECT per nchar/nvarchar column, joined with UNION ALL, and runs the
        // result as dynamic SQL. The table name stays a parameter and is bracketed by QUOTENAME on
        // the server. If the table has no string columns, @s stays empty and the statement returns
        // no rows.
        await using SqlCommand cmd = new SqlCommand(@"DECLARE @s NVARCHAR(max) = '';
                SELECT @s += 'SELECT N' + QUOTENAME(COLUMN_NAME, '''') + ' as Col, COUNT(*) AS LengthCount, ISNULL(MAX(LEN(' + QUOTENAME(COLUMN_NAME) + ')),2) AS MaxLength FROM variablelist.' + QUOTENAME(@table) + ' UNION ALL '
                FROM INFORMATION_SCHEMA.COLUMNS
                WHERE TABLE_SCHEMA = 'variablelist' AND DATA_TYPE IN ('nchar','nvarchar')
                    AND TABLE_NAME = @table;
                IF @s <> '' SET @s = LEFT(@s, LEN(@s) - LEN(' UNION ALL '));
                EXEC (@s);", conn);
        cmd.Parameters.AddWithValue("@table", physicalTable);
        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            string col = (reader["Col"] as string)!;
            int maxLength = Convert.ToInt32(reader["MaxLength"]);
            result[col] = maxLength;
        }
        return result;
    }
    #endregion

    #region columns

    /// <summary>
    /// Returns the index names of the variable list mapped by column name.
    /// Clustered and nonclustered indexes are read; the ID column is skipped.
    /// </summary>
    /// <param name="sharedVariableListID">shared variable list ID</param>
    /// <returns>
    /// Dictionary, key is column name, value is list of index names using the column.
    /// </returns>
    public async Task<Dictionary<string, List<string>>> GetIndexedColumnsAsync(int sharedVariableListID)
    {
        Dictionary<string, List<string>> result = new(StringComparer.OrdinalIgnoreCase);
        await using var conn = new SqlConnection(_connectionString);
        await conn.OpenAsync();

        string? tableName;
        await using (var nameCmd = new SqlCommand(
            "SELECT Name FROM SharedVariableLists WHERE SharedVariableListID = @id", conn))
        {
            nameCmd.Parameters.AddWithValue("@id", sharedVariableListID);
            tableName = (await nameCmd.ExecuteScalarAsync()) as string;
        }
        // An unknown id returns an empty map instead of throwing.
        if (string.IsNullOrEmpty(tableName)) return result;

        await ReadIndexedColumnsAsync(conn, tableName, result).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Reads the column ↔ index relations (clustered and nonclustered indexes) of a list table
    /// into the supplied map. The ID column is skipped; rows with an empty column or index name
    /// are ignored.
    /// </summary>
    private static async Task ReadIndexedColumnsAsync(SqlConnection conn, string physicalTable, Dictionary<string, List<string>> result)
    {
        // Closing brackets are doubled so the name still works as one bracketed identifier inside
        // OBJECT_ID. For example, a]b becomes [a]]b].
        string safeTable = physicalTable.Replace("]", "]]");
        const string sql = @"SELECT c.name AS ColumnName, i.name AS IndexName
            FROM sys.indexes i
            JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
            JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
            WHERE ic.object_id = OBJECT_ID(@obj) AND i.type IN (1, 2) AND c.name <> N'ID';";
        await using (var cmd = new SqlCommand(sql, conn))
        {
            cmd.Parameters.AddWithValue("@obj", $"variablelist.[{safeTable}]");
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
            while (await reader.ReadAsync().ConfigureAwait(false))
            {
                var col = reader["ColumnName"] as string;
                var idx = reader["IndexName"] as string;
                if (string.IsNullOrEmpty(col) || string.IsNullOrEmpty(idx)) continue;
                if (!result.TryGetValue(col, out var list))
                {
                    list = new List<string>();
                    result[col] = list;
                }
                // One index can report the same column more than once through its rows in
                // sys.index_columns. Deduplicating case-insensitively keeps each index name only
                // once per column.
                if (!list.Contains(idx, StringComparer.OrdinalIgnoreCase)) list.Add(idx);
            }
        }
    }

    /// <summary>
    /// Refuses a column reorder of a list whose surviving columns are referenced by a database index.
    /// Changing the order rebuilds every column of the table, and SQL Server does not allow a column
    /// an index references to be dropped.
    /// </summary>
    /// <param name="conn">Open connection to this tenant's database.</param>
    /// <param name="physicalTable">Physical table name (no brackets).</param>
    /// <param name="currentColumnNames">Physical columns in current ORDINAL_POSITION order.</param>
    /// <param name="columns">As received from the client. OriginalName empty = new column.</param>
    /// <exception cref="ListStructureBlockedByIndexException">A surviving column is referenced by an index.</exception>
    private static async Task GuardColumnReorderAgainstIndexesAsync(
        SqlConnection conn, string physicalTable, IReadOnlyList<string> currentColumnNames, List<SharedVariableListDataColumnModel> columns)
    {
        // Columns the client did not send are left out, so deleting a column alone never counts as
        // a reorder. Renamed columns are compared by their new Name. For example, current [A, B]
        // sent as [B', A] (B renamed) gives expected [A, B'], which differs from [B', A], so it is
        // a reorder.
        var expectedOrder = currentColumnNames
            .Where(n => columns.Any(c => string.Equals(c.OriginalName, n, StringComparison.OrdinalIgnoreCase)))
            .Select(n => columns.First(c => string.Equals(c.OriginalName, n, StringComparison.OrdinalIgnoreCase)).Name)
            .Concat(columns.Where(c => string.IsNullOrEmpty(c.OriginalName)).Select(c => c.Name))
            .ToList();
        // Without this, a list that only gets new columns appended would be refused whenever an
        // index exists. The expected order keeps the surviving columns in their current physical
        // order, maps each to its new name and appends the new columns at the end. If the client
        // sends exactly that order, nothing moves and no index check is made.
        if (expectedOrder.SequenceEqual(columns.Select(c => c.Name), StringComparer.OrdinalIgnoreCase)) return; // not a reorder

        var indexedColumns = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        await ReadIndexedColumnsAsync(conn, physicalTable, indexedColumns).ConfigureAwait(false);

        // Only surviving indexed columns count. An indexed column that the client removed is not
        // an offender here, because the reorder would not rebuild it.
        var offenders = currentColumnNames
            .Where(n => indexedColumns.ContainsKey(n) && columns.Any(c => string.Equals(c.OriginalName, n, StringComparison.OrdinalIgnoreCase)))
            .ToList();
        if (offenders.Count == 0) return;

        var affectedIndexes = offenders.SelectMany(n => indexedColumns[n]).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var offenderList = string.Join(", ", offenders);
        var indexList = string.Join(", ", affectedIndexes);
        const string indexMechanics =
            "Changing the order rebuilds every column of the table, and ";
        const string reorderContact =
            "Please contact your database administrator.";

        // The message is logged and also carried by the exception, so the same text reaches both
        // the log and the caller. Nothing has been changed at this point.
        var message = $"Cannot change the column order of list '{physicalTable}' because the database index(es) [{indexList}] " +
            $"reference the column(s) [{offenderList}]. {indexMechanics}" +
            $"SQL Server does not allow a column an index references to be dropped. To reorder the columns, drop the index(es) [{indexList}], " +
            $"change the order, then recreate the index(es). Nothing was changed — the list keeps its columns, its data and its index(es). " +
            $"{reorderContact}";

        Log.Error(message);

        throw new ListStructureBlockedByIndexException(
            message,
            physicalTable,
            offenderList,
            indexList);
    }

    /// <summary>
    /// Names of the nonclustered indexes that reference at least one of the supplied columns.
    /// </summary>
    private static async Task<List<string>> GetDependentNonClusteredIndexNamesAsync(
        SqlConnection conn,
        string physicalTable,
        IEnumerable<string> columns)
    {
        var distinctColumns = columns.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var names = new List<string>();
        // An empty IN () would be invalid SQL, so with no columns the method returns before any
        // query runs.
        if (distinctColumns.Count == 0) return names;

        await using var cmd = new SqlCommand { Connection = conn };
        var columnParams = new List<string>();
        // Each column gets its own parameter, so the IN list grows with the input. For example, 3
        // columns produce IN (@c0, @c1, @c2).
        for (int i = 0; i < distinctColumns.Count; i++)
        {
            var param = $"@c{i}";
            columnParams.Add(param);
            cmd.Parameters.AddWithValue(param, distinctColumns[i]);
        }
        // The table name goes in as a parameter to OBJECT_ID. Only the generated @c0..@cN
        // placeholders are interpolated into the text, never the column values.
        cmd.Parameters.AddWithValue("@obj", $"variablelist.[{physicalTable.Replace("]", "]]")}]");
        cmd.CommandText = $"""
            SELECT DISTINCT i.name AS IndexName
            FROM sys.indexes i
            JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
            JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
            WHERE ic.object_id = OBJECT_ID(@obj) AND i.type = 2 AND c.name IN ({string.Join(", ", columnParams)});
            """;
        await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            if (reader["IndexName"] is string name && !string.IsNullOrEmpty(name) && !names.Contains(name, StringComparer.OrdinalIgnoreCase))
                names.Add(name);
        }
        return names;
    }


    /// <summary>
    /// Gets the definition of a shared variable list as schema model list.
    /// </summary>
    /// <param name="sharedVariableListID">shared variable list ID</param>
    public async Task<IEnumerable<SharedVariableListSchemaColumnData>> GetVariableListSchemaDataAsync(int sharedVariableListID)
    {
        await using var conn = new SqlConnection(_connectionString);
        await conn.OpenAsync();

        var sb = new StringBuilder();
        sb.AppendLine(@"SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS");
        sb.AppendLine(@"    WHERE TABLE_SCHEMA = 'variablelist'");
        sb.AppendLine($@"     AND TABLE_NAME = (SELECT Name FROM SharedVariableLists WHERE SharedVariableListID = {sharedVariableListID})");

        await using var cmd = new SqlCommand(sb.ToString(), conn);
        await using var reader = await cmd.ExecuteReaderAsync();

        var columns = new List<SharedVariableListSchemaColumnData>();
        while (reader.Read())
        {
            string columnName = (string)reader["COLUMN_NAME"];
            string dataType = (string)reader["DATA_TYPE"];
            string? columnDefault = reader["COLUMN_DEFAULT"] as string;
            var column = new SharedVariableListSchemaColumnData
            {
                Name = columnName,
            };

            // Only bit, float and nvarchar are mapped. Any other data type keeps the default Type
            // and gets no MaxLength.
            if (dataType.Equals("bit", StringComparison.OrdinalIgnoreCase))
            {
                column.Type = SharedVariableListColumnTypeEnum.Boolean;
            }
            else if (dataType.Equals("float", StringComparison.OrdinalIgnoreCase))
            {
                column.Type = SharedVariableListColumnTypeEnum.Number;
            }
            else if (dataType.Equals("nvarchar", StringComparison.OrdinalIgnoreCase))
            {
                column.Type = SharedVariableListColumnTypeEnum.String;
                // A missing CHARACTER_MAXIMUM_LENGTH becomes -1. SQL Server itself reports
                // nvarchar(max) as -1.
                column.MaxLength = reader["CHARACTER_MAXIMUM_LENGTH"] is int i ? i : -1;
            }

            if (columnDefault != null)
            {
                // The double-bracket form is tested first, because a value in double brackets
                // would also match the single-bracket form. For example, ((1)) puts '1' at index 2
                // and (1) puts it at index 1.
                if (dataType.Equals("bit", StringComparison.OrdinalIgnoreCase) && columnDefault.StartsWith("((") && columnDefault.EndsWith("))"))
                {
                    //default values in DB are encapsulated with brackets
                    column.DefaultValue = columnDefault[2] == '1';
                }
                else if (dataType.Equals("bit", StringComparison.OrdinalIgnoreCase) && columnDefault.StartsWith("(") && columnDefault.EndsWith(")"))
                {
                    //default values in DB are encapsulated with brackets
                    column.DefaultValue = columnDefault[1] == '1';
                }
                else if (dataType.Equals("float", StringComparison.OrdinalIgnoreCase) && columnDefault.StartsWith("((") && columnDefault.EndsWith("))"))
                {
                    //default values in DB are encapsulated with brackets
                    columnDefault = columnDefault.TrimStart('(').TrimEnd(')');
                    // This parses with the current culture. If parsing fails, DefaultValue is left
                    // unset.
                    if (double.TryParse(columnDefault, out var d))
                    {
                        column.DefaultValue = d;
                    }
                }
                else if (dataType.Equals("nvarchar", StringComparison.OrdinalIgnoreCase) && columnDefault.StartsWith("(N'") && columnDefault.EndsWith("')"))
                {
                    //default values in DB are encapsulated with brackets
                    columnDefault = columnDefault.Remove(columnDefault.Length - 2); //last 2 characters
                    // For example, (N'it''s') becomes it's after the last two characters are cut,
                    // the first three are cut and doubled quotes are collapsed.
                    columnDefault = columnDefault.Remove(0, 3); //first 3 characters
                    columnDefault = columnDefault.Replace("''", "'"); //replace sql notation with normal text qualifier
                    column.DefaultValue = columnDefault;
                }
            }

            columns.Add(column);
        }

        return columns;
    }
    #endregion
}
