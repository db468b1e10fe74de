/*
 * Keeps flow output data in per-flow SQL tables and keeps the HubFlowOutputList metadata that
 * describes those tables in step with them. When a flow already has a table, the table is altered
 * to match the incoming columns, re-read, and then filled row by row inside one transaction. When
 * there is no table yet, or that path throws, a new table named after tableName is created
 * instead. In that case no rows are inserted, and the output list, its column records and each
 * user's default column settings are written through the EF context.
 */
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
{
    public async Task<ListColumnShrinkHelper.ShrinkSummary> ShrinkSystemTableColumnsAsync(string applicationId)
    {
        // Collects the distinct, non-null table names of every output list whose flow belongs to a
        // project of the given application.
        var tableNames = await Context.HubFlowOutputLists
            .Where(list =>
                list.HubFlow.HubFlowProject.ApplicationId == applicationId &&
                list.DbObjectName != null)
            .Select(list => list.DbObjectName)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        // Hands the connection string, the fixed "flowlist" argument and the collected names to
        // the shrink helper, and returns its summary unchanged.
        var summary = await ListColumnShrinkHelper.ShrinkTablesAsync(_connectionString, "flowlist", tableNames)
            .ConfigureAwait(false);

        return summary;
    }


    /// <summary>
    /// Push data to a table in the database. Under the hood: it creates the table
    /// or adapts its structure, inserts the rows
    /// and adds it to the HubFlowOutputList table.
    /// </summary>
    public async Task InsertTableData(int hubFlowId, string tableName, int groupId, List<HubFlowOutputListColumnData> columns)
    {

        // Loads the first output list of the flow. A null result, or one without a table name,
        // sends control to the create-table path.
        var hubFlowOutputList =
            await  Context.HubFlowOutputLists.Where(hfol => hfol.HubFlowId == hubFlowId)
                .FirstOrDefaultAsync();
        var connection = new SqlConnection(_connectionString);
        var commandText = new StringBuilder("INSERT INTO ");
        var newColumnString = new StringBuilder();
        try
        {
            // Starting with CREATE TABLE here means control skips the insert block and falls
            // through to the table creation after the try.
            if (hubFlowOutputList == null || string.IsNullOrEmpty(hubFlowOutputList.DbObjectName))
            {
                // If the table doesn't exist, create it from the column structure
                commandText.Clear();
                commandText.Append("CREATE TABLE ");
            }
            else
            {
                var mergedColumns = await StructureTableByNameAsync(hubFlowOutputList.DbObjectName!);

                // Columns are matched by ColumnPropertyName. For example, a table with {A, B} and
                // input {B, C} gives newColumns {C} and dropColumns {A}.
                var newColumns = columns.Where(c => mergedColumns.All(mc => mc.ColumnPropertyName != c.ColumnPropertyName)).ToList();
                var dropColumns = mergedColumns.Where(c => columns.All(mc => mc.ColumnPropertyName != c.ColumnPropertyName)).ToList();
                _flowListTableRepository.UpdateTableStructure(hubFlowOutputList.DbObjectName!, newColumns, dropColumns);
                // Re-reads the structure after the alter, so the INSERT column list matches the
                // table as it now is.
                mergedColumns = await StructureTableByNameAsync(hubFlowOutputList.DbObjectName!);

                var columnString = new StringBuilder();
                var parameterString = new StringBuilder();
                foreach (var column in mergedColumns)
                {
                    // Doubling a closing bracket keeps a name such as a]b as the single identifier
                    // [a]]b].
                    columnString.Append($"[{column.ColumnPropertyName.Replace("]", "]]")}]");
                    // Parameters are named by position in mergedColumns, so three columns give
                    // @p0, @p1, @p2.
                    parameterString.Append($"@p{mergedColumns.IndexOf(column)}");
                    if (column != mergedColumns.Last())
                    {
                        columnString.Append(", ");
                        parameterString.Append(", ");
                    }
                }

                commandText.Append($"[{hubFlowOutputList.DbObjectName!.Replace("]", "]]")}] ({columnString}) VALUES({parameterString})");

                // The incoming column definitions shape the DataTable, and its values are then
                // mapped onto the merged table columns, keyed by property name.
                var dataTable = CreateDataTableToTransferData(columns, tableName);
                var mappedJsonObjects = JsonHelper.AssignValuesToColumns(mergedColumns, dataTable);
                if (mappedJsonObjects.Count == 0)
                {
                    // This throw is caught below and turns into the create-table path.
                    throw new InvalidOperationException("No valid data rows were generated. Please check your input data.");
                }
                await connection.OpenAsync();
                // Every row goes in through the same transaction, which is committed only after
                // the last row succeeds.
                var transaction = await connection.BeginTransactionAsync();

                await using (var command = new SqlCommand(commandText.ToString(), connection, (SqlTransaction)transaction))
                {
                    foreach (var column in mergedColumns)
                    {
                        // Each parameter is created once with its SQL type. Only the values change
                        // for each row.
                        command.Parameters.Add(new SqlParameter($"@p{mergedColumns.IndexOf(column)}", column.SqlColumnTypeCode.HubFlowOutputListDataType().GetSqlDbType()));
                    }

                    foreach (var data in mappedJsonObjects)
                    {
                        foreach (var column in mergedColumns)
                        {
                            // Every mapped row has to hold a key for each merged column name.
                            command.Parameters[$"@p{mergedColumns.IndexOf(column)}"].Value = data[column.ColumnPropertyName];
                        }

                        await command.ExecuteNonQueryAsync();
                    }
                }

                await transaction.CommitAsync();

                // Passes the number of inserted rows to the cache wait-time adjustment.
                AdaptCacheWaitTimeDependingOnGroupSize(mappedJsonObjects.Count);
                // Returning here skips the create path and the metadata rewrite, and the finally
                // block still disposes the connection.
                return;
            }
        }
        catch (Exception)
        {
            // Any failure in the existing-table path, including a failed alter or insert, discards
            // the exception and falls through to creating a table named tableName.
            commandText.Clear();
            commandText.Append("CREATE TABLE ");
        }
        finally
        {
            await connection.DisposeAsync();
        }


        // The new table takes its name from tableName, not from any stored DbObjectName.
        commandText.Append($"[{tableName.Replace("]", "]]")}] (");
        connection = new SqlConnection(_connectionString);
        try
        {
        await connection.OpenAsync();

        // The command is built from the partial text, and its CommandText is replaced once the
        // column list is complete.
        await using (var command = new SqlCommand(commandText.ToString(), connection))
        {

            foreach (var column in columns)
            {
                commandText.Append($"[{column.ColumnPropertyName.Replace("]", "]]")}] ");

                var sqlDataType = column.SqlColumnTypeCode.HubFlowOutputListDataType().Display();
                // Each column becomes "[Name] TYPE", followed by ", " or, for the last column, the
                // closing parenthesis.
                commandText.Append(
                    $"{sqlDataType}" +
                    $"{(column == columns.Last() ? ")" : ", ")}");
            }

            command.CommandText = commandText.ToString();

            await command.ExecuteNonQueryAsync();
        }
        }
        finally
        {
            await connection.DisposeAsync();
        }
    
        var outputListColumnUserSettings = new List<HubFlowOutputListColumnUserSettings>();
        // Attach on entities with no key set tracks them as Added, so SaveChangesAsync inserts
        // these column records as input, non-returned columns.
        var newOutputListColumns = columns.Select(c => Context.HubFlowOutputListColumnDatas.Attach(new HubFlowOutputListColumnData
        {
            Active = true,
            PublisherAlias = c.PublisherAlias,
            PublisherColumnOutputIndex = c.PublisherColumnOutputIndex,
            ColumnPropertyName = c.ColumnPropertyName,
            ColumnDescription = c.ColumnDescription,
            SqlColumnTypeCode = (sbyte)c.SqlColumnTypeCode,
            SqlColumnTypeDescription = c.SqlColumnTypeDescription,
            SqlColumnLength = c.SqlColumnLength,
            IsNullable = c.IsNullable,
            DecimalPrecision = c.DecimalPrecision,
            TimestampPrecision = c.TimestampPrecision,
            DbColumnTypeCode = null,
            DbColumnLength = c.DecimalPrecision,
            FlowDataType = null,
            IsReturned = false,
            IsInput = true,
            IsPrimaryKey = c.IsPrimaryKey
        }).Entity).ToList();

        // With no output list, one is created together with its columns and saved first, so that
        // its Id and the column Ids exist for the settings lookups.
        if (hubFlowOutputList == null)
        {
            hubFlowOutputList = new HubFlowOutputList
            {
                Active = true,
                DbObjectName = tableName,
                DbObjectType = null,
                DbObjectOutputIndex = null,
                HubFlowId = hubFlowId,
                GroupId = groupId,
                HubFlowOutputListColumnDatas = newOutputListColumns,
            };

            var newHubFlowOutputList = Context.Attach(hubFlowOutputList);
            await Context.SaveChangesAsync();

            var details = await GetFlowOutputListDetailsAsync(newHubFlowOutputList.Entity.Id);
            var userSettings = await GetFlowOutputListUserSettingsAsync(newHubFlowOutputList.Entity.Id, newOutputListColumns.Select(c => c.Id));
            var userColumnSettings = userSettings.SelectMany(us => us.HubFlowOutputListColumnUserSettings).ToList();

            // Adds default column settings for each user and organisation pair returned by the
            // details query.
            foreach (var d in details)
            {
                outputListColumnUserSettings.AddRange(
                    await _userSettingsRepository.AddDefaultFlowOutputListColumnUserSettingsAsync(newOutputListColumns, groupId, d.UserId, d.OrganisationId, userColumnSettings));
            }

            // Persists the user settings added in the loop.
            await Context.SaveChangesAsync();
        }
        else
        {
            // Reads the existing per-user column settings before the reset below, so they can
            // still be passed to the default-settings call.
            var userColumnSettings = (await GetFlowOutputListUserSettingsAsync(hubFlowOutputList.Id,
                    hubFlowOutputList.HubFlowOutputListColumnDatas.Select(c => c.Id)))
                .SelectMany(us => us.HubFlowOutputListColumnUserSettings).ToList();
            await _userSettingsRepository.ResetFlowOutputListColumnUserSettingsAsync(hubFlowOutputList.Id);
            
            // An empty column list leaves the output list inactive and without a table name.
            hubFlowOutputList.DbObjectName = newOutputListColumns.Count > 0 ? tableName : null;
            hubFlowOutputList.Active = newOutputListColumns.Count > 0;
            hubFlowOutputList.HubFlowId = hubFlowId;
            hubFlowOutputList.GroupId = groupId;
            hubFlowOutputList.HubFlowOutputListColumnDatas = newOutputListColumns;

            Context.Attach(hubFlowOutputList);
            // Takes the columns from the attached entity, and the following SaveChangesAsync fills
            // in their Ids before they go to the default settings.
            newOutputListColumns = hubFlowOutputList.HubFlowOutputListColumnDatas.ToList();

            await Context.SaveChangesAsync();
            var details = await GetFlowOutputListDetailsAsync(hubFlowOutputList.Id);
            foreach (var d in details)
            {
                outputListColumnUserSettings.AddRange(
                    await _userSettingsRepository.AddDefaultFlowOutputListColumnUserSettingsAsync(newOutputListColumns, groupId, d.UserId, d.OrganisationId, userColumnSettings));
            }
        }

    }


}
