/*
 * Runs read-only SQL against SQL Server for shared variable lists and for per-group temp tables,
 * and returns the results as DataTables. Non-empty results are kept in two repository caches,
 * which are not read while IsFirstRun is true. Each script first passes through
 * ScriptExecuteHelper. That is either the select-only check, or ValidateHubListFilterSqlScript,
 * which rewrites the script with filter, sort and paging and returns the parameters to bind.
 * Group-key methods read from a bracket-quoted tempTable_ name and fall back to a stored procedure
 * when that table has no rows. The uploader variants stream rows themselves and by default keep
 * only the columns that were non-null in the first row.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

/// <summary>
///     Repository for SharedVariableList
/// </summary>
public partial class SharedVariableListRepository : Repository<SharedVariableList>
{
    /// <summary>
    /// Runs the given script unchanged once it passes the select-only check, and returns null
    /// otherwise. The cache key is the list id alone. Once IsFirstRun is false, a later call with
    /// the same id gets the first cached table whatever script it passes.
    /// </summary>
    [Obsolete("Deprecated due to security issues, please use specific methods.")]
    public async Task<DataTable>? ExecuteUnsafeScriptQueryForVariableDataBySharedVariableListId(string script, int sharedVariableListId)
    {
        // only execute select scripts
        if (!ScriptExecuteHelper.IsSelectScriptSave(script))
        {
            return null;
        }

        if (!IsFirstRun && _scriptCache.TryGetValue(sharedVariableListId, out DataTable cachedDt))
        {
            return cachedDt;
        }

        var connectionString = SqlConnectionExtender.SqlServerConnectionString;

        await using var sqlConnection = new SqlConnection(connectionString);

        await sqlConnection.OpenAsync();

        await using var sqlCommand = new SqlCommand(script, sqlConnection);

        var datasource = new DataTable();
     
        var dataReader = await sqlCommand.ExecuteReaderAsync();

        datasource.Load(dataReader);

        // Empty results are not cached, so a query that returns no rows is sent to the server
        // again on every call.
        if (datasource.Rows.Count != 0)
        {
            _scriptCache[sharedVariableListId] = datasource;
        }

        return datasource;
    }

    /// <summary>
    /// Applies the select-only check to the group key itself, then reads at most ten rows from the
    /// temp table named tempTable_ followed by the group key and the table name. Unlike the Safe
    /// group-key methods, it does not look the group up in UserGroup.
    /// </summary>
    [Obsolete("Deprecated due to security issues, please use specific methods.")]
    public async Task<DataTable>? ExecuteUnsafeScriptQueryForVariableDataByGroupKey(string groupKey, string tableName)
    {
        // only execute select scripts
        if (!ScriptExecuteHelper.IsSelectScriptSave(groupKey))
        {
            return null;
        }

        // The key is a plain concatenation. Group key g1 with table orders gives g1orders, the
        // same key the Safe group-key methods read from and write to in _scriptCache.
        if (!IsFirstRun && _scriptCache.TryGetValue(groupKey + tableName, out DataTable cachedDt))
        {
            return cachedDt;
        }

        var connectionString = SqlConnectionExtender.SqlServerConnectionString;

        await using var sqlConnection = new SqlConnection(connectionString);

        await sqlConnection.OpenAsync();

        // Doubling each closing bracket keeps the name inside one quoted identifier. Group key g1
        // with table a]b produces [tempTable_g1a]]b], which SQL Server reads as the name
        // tempTable_g1a]b.
        await using var sqlCommand = new SqlCommand(
            "select top 10 * from [tempTable_" + (groupKey + tableName).Replace("]", "]]") + "]",
            sqlConnection);

        var datasource = new DataTable();

        var dataReader = await sqlCommand.ExecuteReaderAsync();

        datasource.Load(dataReader);

        // Only a non-empty preview is cached; the procedure fallback below is never cached.
        if (datasource.Rows.Count != 0)
        {
            _scriptCache[groupKey + tableName] = datasource;

            return datasource;
        }

        // get table schema
        var schemaCommand = new SqlCommand("exec [dbo].[sp_GetTableNameColumnsByGroupKey] @groupKey",
            sqlConnection);
        schemaCommand.Parameters.AddWithValue("@groupKey", groupKey);

        // The procedure's result is loaded into the same DataTable, which already holds the temp
        // table's columns from the first Load, so the returned table carries both sets of columns.
        var schemaReader = await schemaCommand.ExecuteReaderAsync();
        datasource.Load(schemaReader);

        return datasource;
    }

    /// <summary>
    /// Returns null when ValidateHubListFilterSqlScript rejects the script. Otherwise it runs the
    /// rewritten script with the helper's parameters and caches non-empty results under a key built
    /// from every argument.
    /// </summary>
    public async Task<DataTable> ExecuteSafeScriptQueryForVariableDataBySharedVariableListId(string sqlScript, int sharedVariableListId, VariableListFilterOptionModel filterOptionModel, bool isAscendingOrder, int? maxRows, int? skipRows)
    {
        // only execute select scripts and ignore excecptions
        var (success, finalSqlScript, params59) = ScriptExecuteHelper.ValidateHubListFilterSqlScript(sqlScript, filterOptionModel, isAscendingOrder, maxRows, skipRows, true);
        
        if (!success)
        {
            return null;
        }

        // Example: list 7, ascending, maxRows 100 and skipRows null give 7|<script>|<filter
        // json>|True|100|. The filter model is serialized to JSON, so two equal filters hit the
        // same entry.
        var cacheKey = $"{sharedVariableListId}|{sqlScript}|{JsonConvert.SerializeObject(filterOptionModel)}|{isAscendingOrder}|{maxRows}|{skipRows}";

        if (!IsFirstRun && _scriptFilterCache.TryGetValue(cacheKey, out var cachedDt))
        {
            return cachedDt;
        }

        var connectionString = SqlConnectionExtender.SqlServerConnectionString;

        await using var sqlConnection = new SqlConnection(connectionString);

        await sqlConnection.OpenAsync();

        await using var sqlCommand = new SqlCommand(finalSqlScript, sqlConnection);
        
        // add parameters if any
        if (params59 is { Count: > 0 })
        {
            // Null entries in the helper's parameter list are skipped, so only real SqlParameter
            // objects reach the command.
            foreach (var parameter in params59)
            {
                if (parameter == null)
                {
                    continue;
                }
                sqlCommand.Parameters.Add(parameter);
            }
        }

        var datasource = new DataTable();
        
        var dataReader = await sqlCommand.ExecuteReaderAsync();

        datasource.Load(dataReader);

        if (datasource.Rows.Count != 0)
        {
            _scriptFilterCache[cacheKey] = datasource;
        }
        
        return datasource;
    }

    /// <summary>
    /// Returns an empty table when the group key fails the select-only check or tableName is null
    /// or empty. Returns null when no UserGroup row has that key, so callers must handle both
    /// outcomes.
    /// </summary>
    public async Task<DataTable> ExecuteSafeScriptQueryForVariableDataByGroupKey(string userGroupKey, string tableName, VariableListFilterOptionModel filterOptionModel, bool isAscendingOrder, int? maxRows, int? skipRows)
    {
        if (!ScriptExecuteHelper.IsSelectScriptSave(userGroupKey) || String.IsNullOrEmpty(tableName))
        {
            return new DataTable();
        }

        // AsNoTracking keeps this existence check from attaching the UserGroup entity to the
        // context.
        var checkUserGroup = await DbContext.UserGroup.AsNoTracking().FirstOrDefaultAsync(x => x.GroupKey == userGroupKey);
        
        if (checkUserGroup == null)
        {
            return null;
        }
 
        // The cache is consulted only when there are no filter options, because its key holds just
        // the group key and table name and no filter details.
        if (!IsFirstRun && (filterOptionModel == null || filterOptionModel.FilterOptions.Count == 0) && _scriptCache.TryGetValue(userGroupKey + tableName, out DataTable cachedDt))
        {
            return cachedDt;
        }

        var connectionString = SqlConnectionExtender.SqlServerConnectionString;

        await using var sqlConnection = new SqlConnection(connectionString);

        await sqlConnection.OpenAsync().ConfigureAwait(false);
        
       
        // With filter options, the full temp table query goes to ValidateHubListFilterSqlScript.
        // Its filtering, ordering and paging then replace the fixed top 10 used in the unfiltered
        // path below.
        if (filterOptionModel != null && filterOptionModel.FilterOptions.Count > 0)
        {
            // create final sql script
            var validateSqlScript = "select * from [tempTable_" + (userGroupKey + tableName).Replace("]", "]]") + "]";
            var (success, finalSqlScript, params60) = ScriptExecuteHelper.ValidateHubListFilterSqlScript(validateSqlScript, filterOptionModel, isAscendingOrder, maxRows, skipRows, true);
            
            if (!success)
            {
                // A rejected filter returns null, while the invalid-key case above returns an
                // empty table.
                return null;
            }
              
            await using var cmd = new SqlCommand(finalSqlScript, sqlConnection);
            
            if (params60 is { Count: > 0 })
            {
                foreach (var parameter in params60)
                {
                    if (parameter == null)
                    {
                        continue;
                    }
                    cmd.Parameters.Add(parameter);
                }
            }
            
            var ds = new DataTable();
        
            var datar = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            ds.Load(datar);

            if (ds.Rows.Count != 0)
            {
                _scriptFilterCache[userGroupKey + tableName] = ds;
            }    
            
            return ds;     
        }

        // Without filters, at most ten rows are read and ordering is left to the server.
        await using var sqlCommand = new SqlCommand(
            "select top 10 * from [tempTable_" + (userGroupKey + tableName).Replace("]", "]]") + "]",
            sqlConnection);

        var datasource = new DataTable();

        var dataReader = await sqlCommand.ExecuteReaderAsync().ConfigureAwait(false);

        datasource.Load(dataReader);

        // A non-empty result is cached in _scriptCache, the same store the unfiltered cache check
        // reads from.
        if (datasource.Rows.Count != 0)
        {
            _scriptCache[userGroupKey + tableName] = datasource;

            return datasource;
        }

        // get table schema
        var schemaCommand = new SqlCommand("exec [dbo].[sp_GetTableNameColumnsByGroupKey] @groupKey",
            sqlConnection);
        schemaCommand.Parameters.AddWithValue("@groupKey", userGroupKey);

        // Reached only when the temp table returned no rows. The procedure's rows are added to the
        // already loaded column set and are not cached.
        var schemaReader = await schemaCommand.ExecuteReaderAsync().ConfigureAwait(false);
        datasource.Load(schemaReader);

        return datasource;
    }

    /// <summary>
    /// Returns the table, a row count and a map from column name to the DateTime, TimeSpan and
    /// TimeOnly values read. It returns null if validation fails. A cache hit returns the cached
    /// table with count 0 and a null map.
    /// </summary>
    public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> ExecuteSafeScriptQueryForVariableDataBySharedVariableListIdForAzureUploader(string sqlScript, int sharedVariableListId, VariableListFilterOptionModel filterOptionModel, 
        bool isAscendingOrder, int? maxRows, int? skipRows, IEnumerable<int>? columnIndexes=null)
    {
        // only execute select scripts and ignore excecptions
        var (success, finalSqlScript, params61) = ScriptExecuteHelper.ValidateHubListFilterSqlScript(sqlScript, filterOptionModel, isAscendingOrder, maxRows, skipRows, true);
        
        if (!success)
        {
            return null;
        }

        // The selected column indexes extend the key: [0, 2] adds 0,2, and null adds an empty
        // segment. Runs with different column sets therefore never share an entry.
        var cacheKey = $"{sharedVariableListId}|{sqlScript}|{JsonConvert.SerializeObject(filterOptionModel)}|{isAscendingOrder}|{maxRows}|{skipRows}|{string.Join(",", columnIndexes ?? Enumerable.Empty<int>())}";

        if (!IsFirstRun && _scriptFilterCache.TryGetValue(cacheKey, out var cachedDt))
        {
            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(cachedDt, 0, null);
        }

        var connectionString = SqlConnectionExtender.SqlServerConnectionString;

        await using var sqlConnection = new SqlConnection(connectionString);

        await sqlConnection.OpenAsync();

        // select use interactive index
        var interactiveString = "set transaction isolation level read uncommitted;";

        // Read uncommitted is prepended unless the caller's original script already mentions an
        // isolation level. The match ignores case and is done on sqlScript, not on the rewritten
        // finalSqlScript.
        if (sqlScript.Contains("transaction isolation level", StringComparison.CurrentCultureIgnoreCase))
        {
            interactiveString = "";
        }

        // Example query: set transaction isolation level read uncommitted; select ... The
        // isolation statement and the script run in one batch on this connection.
        var query = $"{interactiveString} {finalSqlScript}";
        
        await using var sqlCommand = new SqlCommand(query,  sqlConnection);

        // add parameters if any
        if (params61 is { Count: > 0 })
        {
            foreach (var parameter in params61)
            {
                if (parameter == null)
                {
                    continue;
                }
                sqlCommand.Parameters.Add(parameter);
            }
        }
        
        var datasource = new DataTable();

        // With SequentialAccess, cells of each row must be read in ascending ordinal order. The
        // probe below produces ascending indexes, and caller-supplied columnIndexes must keep that
        // order too.
        using (DbDataReader dr = await sqlCommand.ExecuteReaderAsync(System.Data.CommandBehavior.SequentialAccess))
        {
            datasource.Columns.Clear();
            datasource.Rows.Clear();

            // Fetch column names
            var columns = dr.GetColumnSchema();
            // ToDictionary throws on duplicate keys, so a script returning two columns with the
            // same name fails here.
            var columnNamesToIndexes = columns.Select(x => new { x.ColumnName, x.ColumnOrdinal }).ToDictionary(x => x.ColumnName, x => x.ColumnOrdinal);

            if (columnNamesToIndexes == null)
                throw new Exception("Failed to retrieve column updates");


            for (int i = 0; i < columns.Count; i++)
            {
                // Long non-string columns such as varbinary(max) are typed as byte[], while long
                // string columns stay string. MaxLength is taken from the column size only for
                // strings and is -1 for everything else.
                var columnType = (columns[i].IsLong ?? false) && columns[i].DataType != typeof(string) ? typeof(byte[]) : columns[i].DataType;

                datasource.Columns.Add(new DataColumn()
                {
                    DataType = columnType,
                    ColumnName = columns[i].ColumnName,
                    AllowDBNull = columns[i].AllowDBNull ?? true,
                    MaxLength = columnType == typeof(string) ? columns[i].ColumnSize.Value : -1,
                    ColumnMapping = MappingType.Element,
                });
            }

            int rows=0;
            // When no indexes are supplied, the first row is read in full and added to the table,
            // and the ordinals of its non-null cells become the columns read for every later row.
            // Example: a first row (5, NULL, 'x') yields indexes 0 and 2, and rows becomes 1.
            if (columnIndexes == null)
            {
                // read not null columns indexes
                var notNullColumns = new List<int>();
                while (dr.Read())
                {
                    if (rows == 1)
                    {
                        sqlCommand.Cancel();
                    }
                        
                    // only check first row
                    var firstRow = datasource.NewRow();
                    for (int i = 0; i < datasource.Columns.Count; i++)
                    {
                        var rValue = dr[i];

                        if (rValue != DBNull.Value)
                        {
                            notNullColumns.Add(i);
                        }
                        firstRow[i] = rValue;
                    }

                    datasource.Rows.Add(firstRow);
                    rows++;
                    // The break ends the loop after the first row, so this block reads at most one
                    // row.
                    break;
                }

                columnIndexes = notNullColumns.Distinct().ToList();
            }
            
            // create a dictionary for key type string with values List<Object>
            var result = new Dictionary<string, List<object>>();

            // An empty result, or a first row of only nulls, leaves no selected columns. No
            // further rows are read, and the table holds at most the probe row.
            if (columnIndexes.Any())
            {
                // read data with not empty columns only
                while (dr.Read())
                {
                    // Cells of columns outside columnIndexes are never assigned, so they keep the
                    // new row's default, DBNull.
                    var dataRows = datasource.NewRow();

                    foreach (var columnIndex in columnIndexes)
                    {
                        var columnName = datasource.Columns[columnIndex].ColumnName;

                        // The reader ordinal is looked up by name. Because the table's columns
                        // were created in reader order, it matches columnIndex.
                        var rValue = dr.GetValue(columnNamesToIndexes[columnName].Value);

                        // Matching values are appended to the list for their column, and a list is
                        // created on first use. The probe row's values never enter this map.
                        if (rValue != DBNull.Value && rValue is not string && rValue is DateTime || rValue is TimeSpan || rValue is TimeOnly)
                        {
                            if (result.Keys.Contains(columnName))
                            {
                                result[columnName].Add(rValue);
                            }
                            else
                            {
                                result.Add(columnName, new List<object> { rValue });
                            }
                        }
                        dataRows[columnName] = rValue;
                    }

                    datasource.Rows.Add(dataRows);
                }
            }

            // Only non-empty tables are cached, under the full key built above.
            if (datasource.Rows.Count != 0)
            {
                _scriptFilterCache[cacheKey] = datasource;
            }

            // rows counts only the probe row: 1 when the probe read a row, and 0 when it read none
            // or columnIndexes were supplied.
            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(datasource, rows, result);
        }     
    }
    
    /// <summary>
    /// Returns an empty table, 0 and a null map for a failed key check or missing table name, and
    /// null for an unknown group or a rejected filter. Unfiltered calls return the top-ten preview
    /// or the procedure rows, with count 0 and a null map.
    /// </summary>
    public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> ExecuteSafeScriptQueryForVariableDataByGroupKeyForAzureUploader(string groupKey, string tableName, VariableListFilterOptionModel filterOptionModel, 
        bool isAscendingOrder, int? maxRows, int? skipRows, IEnumerable<int>? columnIndexes = null)
    {
        if (!ScriptExecuteHelper.IsSelectScriptSave(groupKey) || String.IsNullOrEmpty(tableName))
        {
            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(new DataTable(), 0, null);
        }

        var checkUserGroup = await DbContext.UserGroup.AsNoTracking().FirstOrDefaultAsync(x => x.GroupKey == groupKey);
        
        if (checkUserGroup == null)
        {
            return null;
        }
 
        // This reads the same _scriptCache entries, keyed by group key plus table name, that the
        // non-uploader group-key methods fill.
        if (!IsFirstRun && (filterOptionModel == null || filterOptionModel.FilterOptions.Count == 0) && _scriptCache.TryGetValue(groupKey + tableName, out DataTable cachedDt))
        {
            return new Tuple<DataTable, int, Dictionary<string, List<object>>> (cachedDt, 0, null); 
        }

        var connectionString = SqlConnectionExtender.SqlServerConnectionString;

        await using var sqlConnection = new SqlConnection(connectionString);

        await sqlConnection.OpenAsync();

        if (filterOptionModel != null && filterOptionModel.FilterOptions.Count > 0)
        {
            // create final sql script
            var validateSqlScript = "select * from [tempTable_" + (groupKey + tableName).Replace("]", "]]") + "]";
            // The filtered branch builds the whole temp table query and lets the helper add
            // filters, order and paging.
            var (success, finalSqlScript, params62) = ScriptExecuteHelper.ValidateHubListFilterSqlScript(validateSqlScript, filterOptionModel, isAscendingOrder, maxRows, skipRows, true);
            
            if (!success)
            {
                return null;
            }
            
            // select use interactive index
            var interactiveString = "set transaction isolation level read uncommitted;";

            // The phrase is searched in the generated temp table query, so it matches only when it
            // appears inside the group key or the table name.
            if (validateSqlScript.Contains("transaction isolation level", StringComparison.CurrentCultureIgnoreCase))
            {
                interactiveString = "";
            }

            var query = $"{interactiveString} {finalSqlScript}";
              
            await using var cmd = new SqlCommand(query,  sqlConnection);

            if (params62 is { Count: > 0 })
            {
                foreach (var parameter in params62)
                {
                    if (parameter == null)
                    {
                        continue;
                    }
                    cmd.Parameters.Add(parameter);
                }
            }
            
            var dt = new DataTable();

            // Streams rows the same way as the list-id uploader: columns come from the reader
            // schema, the first row is probed when no indexes are given, and later rows fill the
            // selected columns only.
            using (DbDataReader dr = await cmd.ExecuteReaderAsync(System.Data.CommandBehavior.SequentialAccess))
            {
                dt.Columns.Clear();
                dt.Rows.Clear();

                // Fetch column names
                var columns = dr.GetColumnSchema();
                var columnNamesToIndexes = columns.Select(x => new { x.ColumnName, x.ColumnOrdinal }).ToDictionary(x => x.ColumnName, x => x.ColumnOrdinal);

                if (columnNamesToIndexes == null)
                    throw new Exception("Failed to retrieve column updates");

                for (int i = 0; i < columns.Count; i++)
                {
                    var columnType = (columns[i].IsLong ?? false) && columns[i].DataType != typeof(string) ? typeof(byte[]) : columns[i].DataType;

                    dt.Columns.Add(new DataColumn()
                    {
                        DataType = columnType,
                        ColumnName = columns[i].ColumnName,
                        AllowDBNull = columns[i].AllowDBNull ?? true,
                        MaxLength = columnType == typeof(string) ? columns[i].ColumnSize.Value : -1,
                        ColumnMapping = MappingType.Element,
                    });
                }

                var rows = 0;
                
                if (columnIndexes == null)
                {
                    // read not null columns indexes
                    var notNullColumns = new List<int>();
                    while (dr.Read())
                    {
                        if (rows == 1)
                        {
                            cmd.Cancel();
                        }
                        
                        // only check first row
                        var firstRow = dt.NewRow();
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            var cellValue = dr[i];

                            if (cellValue != DBNull.Value)
                            {
                                notNullColumns.Add(i);
                            }
                            firstRow[i] = cellValue;
                        }

                        dt.Rows.Add(firstRow);
                        rows++;
                        break;
                    }

                    // Probe ordinals are collected in ascending order, which the sequential-access
                    // reads below require.
                    columnIndexes = notNullColumns.Distinct().ToList();
                }
                
                // create a dictionary for key type string with values List<Object>
                var result = new Dictionary<string, List<object>>();

                if (columnIndexes.Any())
                {
                    // read data with not empty columns only
                    while (dr.Read())
                    {
                        var dataRows = dt.NewRow();

                        foreach (var columnIndex in columnIndexes)
                        {
                            var columnName = dt.Columns[columnIndex].ColumnName;

                            var rValue = dr.GetValue(columnNamesToIndexes[columnName].Value);

                            // DateTime, TimeSpan and TimeOnly values are gathered per column name,
                            // starting from the second row when a probe ran.
                            if (rValue != DBNull.Value && rValue is not string && rValue is DateTime || rValue is TimeSpan || rValue is TimeOnly)
                            {
                                if (result.Keys.Contains(columnName))
                                {
                                    result[columnName].Add(rValue);
                                }
                                else
                                {
                                    result.Add(columnName, new List<object> { rValue });
                                }
                            }
                            dataRows[columnName] = rValue;
                        }

                        dt.Rows.Add(dataRows);
                    }
                }

                if (dt.Rows.Count != 0)
                {
                    // The key is the group key plus table name only, without the filter, order or
                    // paging values, unlike the list-id uploader's key.
                    _scriptFilterCache[groupKey + tableName] = dt;
                }
            
                return new Tuple<DataTable, int, Dictionary<string, List<object>>>(dt, rows, result);
            }   
        }

        // Unfiltered path: it reads at most ten rows from the bracket-quoted temp table name,
        // built in the same way as above.
        await using var sqlCommand = new SqlCommand(
            "select top 10 * from [tempTable_" + (groupKey + tableName).Replace("]", "]]") + "]",
            sqlConnection);

        var datasource = new DataTable();

        var dataReader = await sqlCommand.ExecuteReaderAsync();

        datasource.Load(dataReader);

        if (datasource.Rows.Count != 0)
        {
            // A non-empty preview is cached in _scriptCache and returned with count 0 and no value
            // map.
            _scriptCache[groupKey + tableName] = datasource;

            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(datasource, 0, null);
        }

        // get table schema
        var schemaCommand = new SqlCommand("exec [dbo].[sp_GetTableNameColumnsByGroupKey] @groupKey",
            sqlConnection);
        schemaCommand.Parameters.AddWithValue("@groupKey", groupKey);

        // The procedure runs only when the preview is empty, and its rows are returned without
        // caching.
        var schemaReader = await schemaCommand.ExecuteReaderAsync();
        datasource.Load(schemaReader);

        return new Tuple<DataTable, int, Dictionary<string, List<object>>>(datasource, 0, null);
    }
}
