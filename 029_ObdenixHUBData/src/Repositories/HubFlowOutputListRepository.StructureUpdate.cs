/*
 * Synchronises a flow list's SQL Server table in the flowlist schema with a column specification,
 * then brings the related EF Core records in line. The method looks up the output list and reads
 * the current table structure. Only when the column count, names or types differ does it build one
 * T-SQL batch inside a transaction. That batch drops default constraints, removes, adds or alters
 * columns, and restores defaults. If the physical column order then differs from the
 * specification, a second batch rebuilds the spec columns through temporary copies. Afterwards
 * per-user column settings, MQTT variable links and saved filters are adjusted and saved through
 * the shared Context.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Common;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Obdenix.HUB.Common.Resources;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
    {
        /// <summary>
        /// Updates the database structure for a flow list table by adding/removing/modifying columns to match the provided column specification.
        /// This includes:
        /// - Compare current database table structure to the provided column list.
        /// - Remove columns which are not in the column list.
        /// - Add new columns if they are available in the column list but not yet in the database table.
        /// - Only add columns with data types defined in the column specification.
        /// - If the current and new data type are the same (e.g. nvarchar), the length is matched and only adjusted if the new length is above the current max. length in the table.
        /// - If the current and new data type are NOT the same, first the column is deleted and then re-added with the new type.
        /// </summary>
        public async Task UpdateHubFlowOutputListDBStructure(int hubFlowId, string tableName, bool internalIdColumn, List<HubFlowOutputListColumnData> columns, int groupId)
        {
            // Object IDs are refreshed before the output list is read and again at the end, but
            // the second call is skipped when no structural difference is found.
            await UpdateHubFlowOutputListDBObjectIDsAsync().ConfigureAwait(false);

            // The list is matched by flow id and exact DataName; SingleOrDefaultAsync throws if
            // more than one row matches, and no match leads to the exception in the final else
            // branch.
            var outputList = await Context.HubFlowOutputLists.SingleOrDefaultAsync(p => p.HubFlowId == hubFlowId && p.DataName.Equals(tableName)).ConfigureAwait(false);
            if (outputList != null)
            {
                // A separate SqlConnection on _connectionString runs the raw DDL batches, while
                // settings and MQTT variables go through the EF Context, so each DDL batch has
                // already committed before the Context saves its changes.
                using (var connection = new SqlConnection(_connectionString))
                {
                    // Declared outside the try so the finally blocks and the rethrow after them
                    // can still reach the command and the captured exception.
                    SqlCommand? cmd = null;
                    Exception? exceptionDBCmd = null;
                    // Set to 1 only when the table already matches the specification; it makes the
                    // method return right after the connection is disposed.
                    int isCheckTableNotExist = 0;
                    try
                    {
                        await connection.OpenAsync().ConfigureAwait(false);

                        var sb = new StringBuilder();
                        // The transaction and TRY are opened here, but the batch text is executed
                        // only in the columnsChanged branch; otherwise it is discarded.
                        sb.AppendLine("BEGIN TRANSACTION");
                        sb.AppendLine("BEGIN TRY");

                        // get all columns and compare with the columns to set
                        var dataTable = await GetDataTableStructureAsync(tableName, outputList.DbObjectName, groupId).ConfigureAwait(false);

                        // With internalIdColumn the first table column is treated as the ID and
                        // skipped. Example: table Id, A, B and spec [A, B] gives 3 - 1 = 2, equal
                        // counts, then table positions 1 and 2 are compared with spec positions 0
                        // and 1.
                        var idColumns = internalIdColumn ? 1 : 0;
                        bool columnsChanged = dataTable.Columns.Count - idColumns != columns.Count;
                        // The loop stops at the first difference; once the count check has set
                        // columnsChanged, the || short-circuits, so spec indexes past its end are
                        // never read. Name comparison here is case-sensitive, unlike the
                        // case-insensitive matching used for add and remove below.
                        for (int i = idColumns; i < dataTable.Columns.Count; i++)
                        {
                            // compare name and length
                            columnsChanged = columnsChanged || !dataTable.Columns[i].ColumnName.Equals(columns[i - idColumns].Name) || !DataTableHelper.EqualsSqlDataTypeListColumnTypeEnum(dataTable.Columns[i].DataType, columns[i - idColumns].Type);
                            if (columnsChanged) break;
                        }

                        if (columnsChanged)
                        {
                            List<string> columnsToRemove = new();
                            // Current names exclude the column named InternalIdColName whether or
                            // not internalIdColumn is set; this list drives both removal and the
                            // split into added and retained columns.
                            var currentColumnNames = dataTable.Columns.Cast<DataColumn>().Where(c => !c.ColumnName.Equals(InternalIdColName)).Select(c => c.ColumnName).ToList();
                            foreach (var column in currentColumnNames)
                            {
                                // Matching ignores case, and spec entries with a null Name never
                                // match, so a table column survives only if some named spec column
                                // equals it case-insensitively.
                                if (!columns.Any(p => p.Name != null && p.Name.Equals(column, StringComparison.OrdinalIgnoreCase)))
                                {
                                    columnsToRemove.Add(column);
                                }
                            }

                            // drop all (potentially existing) constraints
                            sb.AppendLine();
                            // Every default constraint on flowlist.<DbObjectName> is dropped
                            // through dynamic SQL, because SQL Server rejects DROP COLUMN and
                            // ALTER COLUMN on a column bound to a default; retained columns get
                            // their defaults back further down.
                            sb.AppendLine("DECLARE @SQL [varchar](MAX)");
                            sb.AppendLine("SET @SQL = ''");
                            sb.AppendLine("SELECT @sql = @sql + 'ALTER TABLE [' + SCHEMA_NAME([schema_id]) + '].[' + OBJECT_NAME([parent_object_id]) + '] DROP CONSTRAINT [' + [name] + '];' ");
                            sb.AppendLine($"FROM [sys].[default_constraints]");
                            // Single quotes in the object name are doubled because it sits inside
                            // a string literal compared with the schema-qualified name built from
                            // sys.default_constraints.
                            sb.AppendLine($"WHERE  SCHEMA_NAME([schema_id]) + '.'+OBJECT_NAME([parent_object_id]) = 'flowlist.{outputList.DbObjectName.Replace("'", "''")}'");
                            sb.AppendLine("EXEC (@SQL)");
                            sb.AppendLine();

                            if (columnsToRemove.Any())
                            {
                                // MQTT variables bound to this list through a removed column are
                                // unlinked by clearing HubFlowOutputListId; the change is only
                                // tracked here and written by the later SaveChangesAsync.
                                var mqttVariables = await Context.MqttVariables
                                    .Where(v => v.HubFlowOutputListId == outputList.HubFlowOutputListId && columnsToRemove.Contains(v.ColumnName))
                                    .ToListAsync();
                                foreach (var v in mqttVariables)
                                {
                                    v.HubFlowOutputListId = null;
                                    Context.MqttVariables.Update(v);
                                }

                                // All removed columns go into one DROP COLUMN statement. Example:
                                // columnsToRemove [A, B] yields the header line followed by the
                                // two quoted names separated by a comma, with no comma after the
                                // last entry.
                                sb.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} DROP COLUMN ");
                                foreach (var columnToRemove in columnsToRemove)
                                {
                                    sb.Append($"{DataTableHelper.QuoteIdentifier(columnToRemove)}");
                                    if (columnsToRemove.IndexOf(columnToRemove) < columnsToRemove.Count - 1)
                                    {
                                        sb.Append(", ");
                                    }
                                }

                                sb.AppendLine();
                            }

                            // compare the columns set and see if they need to be added
                            sb.AppendLine();
                            // columnsToAdd and columnsToModify are deferred queries over
                            // currentColumnNames and are re-evaluated at each use below; since
                            // that list is not changed afterwards, they give the same result each
                            // time and together cover every spec column.
                            var columnsToAdd = columns.Where(column => !currentColumnNames.Contains(column.Name, StringComparer.OrdinalIgnoreCase));
                            foreach (var column in columnsToAdd)
                            {
                                // Added columns are NOT NULL with an inline DEFAULT, so SQL Server
                                // fills existing rows with that default; text types get
                                // DefaultFlowListStringLength.
                                sb.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} ADD {DataTableHelper.QuoteIdentifier(column.Name)} {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, DefaultFlowListStringLength)} DEFAULT {DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type)} NOT NULL");
                            }

                            // compare the columns set and see if they need to be modified
                            var columnsToModify = columns.Where(column => currentColumnNames.Contains(column.Name, StringComparer.OrdinalIgnoreCase));
                            // Current lengths are read before the batch runs, so a retained column
                            // keeps its existing declared length; the map holds text columns only.
                            var currentStringLengths = await ListColumnGrowthHelper.GetStringColumnLengthsAsync(_connectionString, "flowlist", outputList.DbObjectName).ConfigureAwait(false);
                            foreach (var column in columnsToModify)
                            {
                                // The DataTable column is looked up case-insensitively; if none is
                                // found, the else branch runs and the column is altered in place.
                                var col = dataTable.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName.Equals(column.Name, StringComparison.OrdinalIgnoreCase));
                                // A type change drops and re-adds the column, so its stored values
                                // are replaced by the type's default, the column moves to the end
                                // of the table, and linked MQTT variables are unlinked as for
                                // removed columns.
                                if (col != null && !DataTableHelper.EqualsSqlDataTypeListColumnTypeEnum(col.DataType, column.Type))
                                {
                                    // current column does not have the same type will needs to be re-created (drop, then re-add)
                                    var mqttVariables = await Context.MqttVariables
                                        .Where(v => v.HubFlowOutputListId == outputList.HubFlowOutputListId && v.ColumnName == column.Name)
                                    .ToListAsync();
                                    foreach (var v in mqttVariables)
                                    {
                                        v.HubFlowOutputListId = null;
                                        Context.MqttVariables.Update(v);
                                    }

                                    sb.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} DROP COLUMN {DataTableHelper.QuoteIdentifier(column.Name)}");
                                    sb.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} ADD {DataTableHelper.QuoteIdentifier(column.Name)} {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, DefaultFlowListStringLength)} DEFAULT {DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type)} NOT NULL");
                                }
                                else
                                {
                                    // current column has the same type will check if there is a need to adjust (extend) the column length
                                    sb.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} ALTER COLUMN {DataTableHelper.QuoteIdentifier(column.Name)} {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, currentStringLengths.GetValueOrDefault(column.Name))} NOT NULL");
                                    sb.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} ADD DEFAULT {DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type)} FOR {DataTableHelper.QuoteIdentifier(column.Name)}");
                                }
                            }

                            // On any error inside the batch, the CATCH block rolls back everything
                            // from the constraint drop onward and THROW re-raises it.
                            // ExecuteNonQueryAsync then fails, and none of the metadata steps
                            // after it run.
                            sb.AppendLine("COMMIT");
                            sb.AppendLine("END TRY");
                            sb.AppendLine("BEGIN CATCH");
                            sb.AppendLine("ROLLBACK;");
                            sb.AppendLine("THROW;");
                            sb.AppendLine("END CATCH");

                            var sqlCmds = sb.ToString();

                            // The whole batch runs as one command text without parameters; names
                            // enter it only through QuoteIdentifier or quote doubling.
                            cmd = new SqlCommand(sqlCmds, connection);
                            try
                            {
                                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);

                                // refresh flow list column metadata
                                var hasReorder = false;
                                // The structure is read again after the batch so the order check
                                // sees the columns as SQL Server now holds them, with added and
                                // re-created columns appended at the end.
                                var dataTableRefreshed = await GetDataTableStructureAsync(tableName, outputList.DbObjectName, groupId).ConfigureAwait(false);
                                var outputListOldestColumnPositionId = -1; // column position ordering start from 0 (single order number gets incremented after each matching column was found below)
                                foreach (DataColumn col in dataTableRefreshed.Columns)
                                {
                                    // The first refreshed column is always skipped as the ID
                                    // column, then each following column is compared with the spec
                                    // entry at the same position. Example: refreshed Id, A, C, B
                                    // against spec [A, B, C]: Id is skipped, A matches, C differs
                                    // from B, so hasReorder is set.
                                    if (outputListOldestColumnPositionId == -1)
                                    {
                                        // the first time we only increment the column posiiton counter to have SQL auto generated column ID marked with "-1"
                                        outputListOldestColumnPositionId++;
                                        continue;
                                    }

                                    if (!col.ColumnName.Equals(columns[outputListOldestColumnPositionId].Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // if any of the columns appear different
                                        hasReorder = true;
                                        break;
                                    }
                                    outputListOldestColumnPositionId++;
                                }

                                // recreate the table in order to meet the correct column sort
                                if (hasReorder)
                                {
                                    // The rebuild reorders by copying: every spec column gets a
                                    // temporary '<name>_d' copy, the originals are dropped and the
                                    // copies renamed, so the spec columns end up in spec order
                                    // behind the columns outside the spec, such as the ID column.
                                    var sbRecreateTable = new StringBuilder();
                                    sbRecreateTable.AppendLine("BEGIN TRANSACTION");
                                    sbRecreateTable.AppendLine("BEGIN TRY");
                                    sbRecreateTable.AppendLine();
                                    // Defaults are dropped again because the first batch
                                    // re-created them, and the DROP COLUMN statements below would
                                    // fail on them.
                                    sbRecreateTable.AppendLine("DECLARE @SQL [varchar](MAX)");
                                    sbRecreateTable.AppendLine("SET @SQL = ''");
                                    sbRecreateTable.AppendLine("SELECT @sql = @sql + 'ALTER TABLE [' + SCHEMA_NAME([schema_id]) + '].[' + OBJECT_NAME([parent_object_id]) + '] DROP CONSTRAINT [' + [name] + '];' ");
                                    sbRecreateTable.AppendLine($"FROM [sys].[default_constraints]");
                                    sbRecreateTable.AppendLine($"WHERE  SCHEMA_NAME([schema_id]) + '.'+OBJECT_NAME([parent_object_id]) = 'flowlist.{outputList.DbObjectName.Replace("'", "''")}'");
                                    sbRecreateTable.AppendLine("EXEC (@SQL)");
                                    sbRecreateTable.AppendLine();

                                    // Temporary columns use DefaultFlowListStringLength for text
                                    // types, not the lengths read earlier; ']' in the name is
                                    // doubled to keep the bracketed '<name>_d' identifier intact.
                                    foreach (var columnData in columns)
                                    {
                                        // create temporary column "<columnName>_d"
                                        sbRecreateTable.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} ADD [{columnData.Name.Replace("]", "]]")}_d] {DataTableHelper.GetSqlServerColumnTypeDefinition(columnData.Type, DefaultFlowListStringLength)} DEFAULT {DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(columnData.Type)} NOT NULL");
                                    }
                                    sbRecreateTable.AppendLine();

                                    // Each UPDATE is wrapped in EXEC so it is compiled only when
                                    // it runs; referring to the just-added '_d' columns directly
                                    // in the same batch would fail when the batch is compiled.
                                    foreach (var columnData in columns)
                                    {
                                        // save data from actual column to "<columnName>_d" column
                                        sbRecreateTable.AppendLine($"EXEC('UPDATE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} SET [{columnData.Name.Replace("]", "]]")}_d] = {DataTableHelper.QuoteIdentifier(columnData.Name)}')");
                                    }
                                    sbRecreateTable.AppendLine();

                                    foreach (var columnData in columns)
                                    {
                                        // drop actual columns
                                        sbRecreateTable.AppendLine($"ALTER TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputList.DbObjectName)} DROP COLUMN {DataTableHelper.QuoteIdentifier(columnData.Name)}");
                                    }
                                    sbRecreateTable.AppendLine();

                                    // Renaming does not move columns, so the final order comes
                                    // from the order in which the '_d' columns were added; ']' is
                                    // doubled for the brackets and quotes for the sp_rename string
                                    // literals.
                                    foreach (var columnData in columns)
                                    {
                                        // rename temporary "<columnName>_d" columns to actual name in new order
                                        sbRecreateTable.AppendLine($"EXEC sp_rename 'flowlist.[{outputList.DbObjectName.Replace("]", "]]").Replace("'", "''")}].[{columnData.Name.Replace("]", "]]").Replace("'", "''")}_d]', '{columnData.Name.Replace("'", "''")}', 'COLUMN';");
                                    }
                                    sbRecreateTable.AppendLine();

                                    sbRecreateTable.AppendLine("COMMIT");
                                    sbRecreateTable.AppendLine("END TRY");
                                    sbRecreateTable.AppendLine("BEGIN CATCH");
                                    sbRecreateTable.AppendLine("ROLLBACK;");
                                    sbRecreateTable.AppendLine("THROW;");
                                    sbRecreateTable.AppendLine("END CATCH");

                                    var sqlCmdRecreate = sbRecreateTable.ToString();

                                    // The rebuild runs on the same connection; an error is
                                    // captured, the command disposed, then rethrown with
                                    // ExceptionDispatchInfo so the original stack trace survives
                                    // and the enclosing catch receives it.
                                    var cmdRecreate = new SqlCommand(sqlCmdRecreate, connection);
                                    Exception? exceptionDBCmdRecreate = null;
                                    try
                                    {
                                        try
                                        {
                                            await cmdRecreate.ExecuteNonQueryAsync().ConfigureAwait(false);
                                        }
                                        catch (Exception ex) { exceptionDBCmdRecreate = ex; }
                                        finally { if (cmdRecreate != null) { await cmdRecreate.DisposeAsync(); } }
                                        if (exceptionDBCmdRecreate != null) { ExceptionDispatchInfo.Capture(exceptionDBCmdRecreate).Throw(); }
                                    }
                                    finally
                                    {
                                        cmdRecreate = null;
                                    }
                                }

                                // column settings and filtering update
                                bool columnSettingsAndFilteringUpdated = false;

                                // flowlist column settings update
                                {
                                    // Column user settings of all users for this list are loaded
                                    // into one tracked list that is edited in memory and marked
                                    // with UpdateRange.
                                    var allColumnUserSettings = await Context.HubFlowOutputListColumnUserSettings.Where(x => x.HubFlowOutputListId == outputList.HubFlowOutputListId).ToListAsync();

                                    // remove column settings which are not available anymore
                                    if (columnsToRemove.Any())
                                    {
                                        bool columnSettingsRemoved = false;
                                        foreach (var columnToRemove in columnsToRemove)
                                        {
                                            // Removed settings are deleted from the store and
                                            // dropped from the local list, which is marked for update.
                                            Context.HubFlowOutputListColumnUserSettings.RemoveRange(allColumnUserSettings.Where(s => s.ColumnName.Equals(columnToRemove)).ToList());
                                            if (allColumnUserSettings.RemoveAll(s => s.ColumnName.Equals(columnToRemove)) > 0)
                                            {
                                                Context.HubFlowOutputListColumnUserSettings.UpdateRange(allColumnUserSettings);
                                                columnSettingsAndFilteringUpdated = true;
                                                columnSettingsRemoved = true;
                                            }
                                        }

                                        // After a removal, the whole list, all users together, is
                                        // sorted by DisplayIndex and renumbered from 0 in that
                                        // order. Example: remaining indexes 0, 2, 5 become 0, 1,
                                        // 2.
                                        if (columnSettingsRemoved)
                                        {
                                            // update "DisplayIndex"
                                            allColumnUserSettings.Sort((a, b) => a.DisplayIndex!.Value.CompareTo(b.DisplayIndex));
                                            for (int dIndex = 0; dIndex < allColumnUserSettings.Count; dIndex++)
                                            {
                                                var setting = allColumnUserSettings.ElementAt(dIndex);
                                                setting.DisplayIndex = dIndex;
                                            }
                                            Context.HubFlowOutputListColumnUserSettings.UpdateRange(allColumnUserSettings);
                                        }
                                    }

                                    // add new column settings
                                    if (columnsToAdd.Any())
                                    {
                                        // Only users whose every setting has a DisplayIndex take
                                        // part, and users with no setting for this list get none;
                                        // for each participating user, numbering continues from
                                        // that user's highest index.
                                        var groupedColumnUserSettings = allColumnUserSettings.GroupBy(s => s.UserId)
                                                                                             .Where(g => g.All(s => s.DisplayIndex.HasValue))
                                                                                             .ToList();

                                        var nextColumnDisplayIndexPerUser = new Dictionary<int, int>();
                                        foreach (var group in groupedColumnUserSettings)
                                        {
                                            int nextColumnDisplayIndex = group.Max(s => s.DisplayIndex) ?? -1;
                                            nextColumnDisplayIndexPerUser.Add(group.Key, nextColumnDisplayIndex);
                                        }

                                        // Each added column gets one visible setting per user,
                                        // placed after that user's current last column, with width
                                        // and sort order -1. Example: a user whose highest index
                                        // is 4 gets 5 and 6 for two added columns.
                                        foreach (var column in columnsToAdd)
                                        {
                                            foreach (var nextColumnDisplayIndex in nextColumnDisplayIndexPerUser)
                                            {
                                                // add new default column setting
                                                int newNextColumnDisplayIndex = nextColumnDisplayIndex.Value + 1;
                                                HubFlowOutputListColumnUserSettings newColumnSetting = new()
                                                {
                                                    UserId = nextColumnDisplayIndex.Key,
                                                    HubFlowOutputListId = outputList.HubFlowOutputListId,
                                                    ColumnName = column.Name,
                                                    DisplayIndex = newNextColumnDisplayIndex,
                                                    Width = -1,
                                                    SortOrder = -1,
                                                    Visible = true
                                                };
                                                allColumnUserSettings.Add(newColumnSetting);
                                                // update next column display index
                                                nextColumnDisplayIndexPerUser[nextColumnDisplayIndex.Key] = newNextColumnDisplayIndex;
                                                columnSettingsAndFilteringUpdated = true;
                                            }
                                        }

                                        // New settings are in the local list, so this call passes
                                        // them to the Context together with the existing ones.
                                        Context.HubFlowOutputListColumnUserSettings.UpdateRange(allColumnUserSettings);
                                    }
                                }

                                // flowlist filtering update
                                {
                                    var allHubFlowOutputListUserSettings = await Context.HubFlowOutputListUserSettings.Where(x => x.HubFlowOutputListId == outputList.HubFlowOutputListId).ToListAsync();

                                    if (allHubFlowOutputListUserSettings != null)
                                    {
                                        // Because every spec column is either added or retained,
                                        // this holds whenever the spec is non-empty, and then
                                        // every user's saved filter for this list is cleared.
                                        if (columnsToAdd.Any() || columnsToModify.Any() || columnsToRemove.Any())
                                        {
                                            // always reset filterings if there is any column change
                                            columnSettingsAndFilteringUpdated = true;
                                            allHubFlowOutputListUserSettings.ForEach(u => u.FilterJson = null);
                                            Context.HubFlowOutputListUserSettings.UpdateRange(allHubFlowOutputListUserSettings);
                                        }
                                    }
                                }

                                if (columnSettingsAndFilteringUpdated)
                                {
                                    // One SaveChangesAsync writes the settings, the cleared
                                    // filters and the MQTT variable unlinking tracked earlier; the
                                    // DDL has already been committed by then.
                                    await Context.SaveChangesAsync();
                                }
                            }
                            catch (Exception ex) { exceptionDBCmd = ex; }
                            finally { if(cmd != null) { await cmd.DisposeAsync(); } }
                            if (exceptionDBCmd != null) { ExceptionDispatchInfo.Capture(exceptionDBCmd).Throw(); }
                            cmd = null;
                        }
                        else
                        {
                            // No structural difference: nothing is executed, and the method
                            // returns without the second object-ID update.
                            isCheckTableNotExist = 1;
                        }
                    }
                    catch (Exception ex) { exceptionDBCmd = ex; }
                    finally { if (connection != null) { await connection.DisposeAsync(); } }
                    // The connection is disposed in finally before the captured error is rethrown,
                    // so a failure anywhere above surfaces here with its original stack trace.
                    if (exceptionDBCmd != null) { ExceptionDispatchInfo.Capture(exceptionDBCmd).Throw(); }
                    if (isCheckTableNotExist == 1) { return; }
                }

                // always update object ids of the flows lists
                await UpdateHubFlowOutputListDBObjectIDsAsync().ConfigureAwait(false);
            }
            else
            {
                // Raised with a localized message when no output list matches the flow id and
                // table name.
                throw new Exception(ResourcesHelper.GetValue("_General_TheTableDoesNotExist"));
            }
        }
    }
}
