/*
 * Applies an edited table definition for a shared variable list to its SQL Server table in the
 * variablelist schema, then aligns the metadata stored with it. The requested columns are compared
 * with the table's live structure, read under the old name, and sorted into removals, renames,
 * additions and in-place updates. These become one T-SQL batch run in a single transaction. If the
 * physical column order then differs from the requested order, a second transactional batch
 * rebuilds every column. MQTT bindings, per-user column settings, permissions, filters and
 * validations are then updated through the EF context and saved in up to two SaveChanges calls.
 */
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using System.ComponentModel;
using Obdenix.HUB.Common.Resources;
using Newtonsoft.Json;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// The list order of columns is the desired column order. An entry with a null or empty
        /// OriginalName is a new column; otherwise OriginalName names the existing column it maps
        /// to. Throws if no list has the given ID.
        /// </summary>
        public async Task UpdateTableAsync(int sharedVariableListID, string tableName, string description, int userId, List<SharedVariableListDataColumnModel> columns)
        {
            // The cache is invalidated before any check or SQL runs, so it happens even when the
            // method later throws because the list does not exist.
            ListColumnGrowthHelper.InvalidateCache("variablelist", tableName);

            // The object IDs are refreshed before the work starts and again at the very end, after
            // the table may have been renamed.
            await UpdateVariableListDBObjectIDsAsync().ConfigureAwait(false);

            // The entity's Name and Description are only read here: the rename and the description
            // change are written by raw SQL in the batch, not through this tracked entity.
            var sharedVariableList = await Context.SharedVariableLists.FirstOrDefaultAsync(p => p.SharedVariableListId == sharedVariableListID);
            if (sharedVariableList != null)
            {
                // The batches use their own connection rather than the EF context's, so the DDL
                // transactions commit independently of the later SaveChangesAsync calls.
                await using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    await conn.OpenAsync().ConfigureAwait(false);

                    //check which columns must be deleted, renamed, added...
                    StringBuilder commandText = new StringBuilder();
                    // Every statement sits inside one TRY block; the first error jumps to CATCH,
                    // which rolls back all earlier steps and rethrows, so ExecuteNonQueryAsync
                    // raises a SqlException.
                    commandText.AppendLine("BEGIN TRANSACTION");
                    commandText.AppendLine("BEGIN TRY");

                    // The structure is read under the old name because the table is only renamed
                    // by the batch below. It is read from the database, so it reflects the current
                    // schema.
                    var existingTableStructure = await GetDataTableStructureAsync(sharedVariableList.Name, userId).ConfigureAwait(false);
                    // The comparison ignores case, so a name change only in letter case issues no
                    // sp_rename.
                    if (!sharedVariableList.Name.Equals(tableName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The old name goes inside brackets, so "]" is doubled as well as "'"; for
                        // example, "Ab]c" becomes [Ab]]c]. The new name is passed as a plain
                        // string, so only quotes are doubled.
                        commandText.AppendLine($"EXEC sp_rename 'variablelist.[{sharedVariableList.Name.Replace("]", "]]").Replace("'", "''")}]', '{tableName.Replace("'", "''")}';");
                    }

                    // A null description interpolates as nothing and is stored as N'', so changing
                    // an existing description to null stores an empty string.
                    if (sharedVariableList.Description != description)
                    {
                        commandText.AppendLine($"UPDATE SharedVariableLists SET Description = N'{description?.Replace("'", "''")}' WHERE SharedVariableListID = {sharedVariableListID}");
                    }

                    List<string> columnsToRemove = new List<string>();
                    // Only a column named exactly "ID" is excluded, matched case-sensitively;
                    // every other column is a data column.
                    var existingColumns = existingTableStructure.Columns.Cast<DataColumn>().Where(c => c.ColumnName.Equals("ID") == false).Select(c => c.ColumnName).ToList();
                    foreach (string column in existingColumns)
                    {
                        // An existing column survives only if some entry's OriginalName matches it
                        // ignoring case. For example, with existing A, B, C and entries whose
                        // OriginalName is A and B, C is removed. New entries never keep a column
                        // alive.
                        if (columns.Any(p => p.OriginalName != null && p.OriginalName.Equals(column, StringComparison.OrdinalIgnoreCase)) == false)
                        {
                            //This column is not part of the list anymore, so we have to delete it
                            columnsToRemove.Add(column);
                        }
                    }
                    // This runs against the database before any batch executes, so it is given the
                    // old table name and the pre-change column names.
                    await GuardColumnReorderAgainstIndexesAsync(conn, sharedVariableList.Name, existingColumns, columns).ConfigureAwait(false);


                    // The next statements run after the sp_rename above within the same batch,
                    // which is why the constraint filter below uses the new table name.
                    commandText.AppendLine();
                    //Drop all default constraints on this table before deleting or renaming any columns (default constraints are bound to the column name instead of the column id)
                    commandText.AppendLine("DECLARE @SQL NVARCHAR(MAX)");
                    commandText.AppendLine("SET @SQL = N''");
                    // Assigning in a SELECT concatenates one DROP statement per matching row into
                    // @SQL. With no default constraints, @SQL stays empty and the EXEC does
                    // nothing.
                    commandText.AppendLine("SELECT @sql = @sql + 'ALTER TABLE [' + SCHEMA_NAME([schema_id]) + '].[' + OBJECT_NAME([parent_object_id]) + '] DROP CONSTRAINT [' + [name] + '];' ");
                    commandText.AppendLine("FROM [sys].[default_constraints]");
                    commandText.AppendLine($"WHERE  SCHEMA_NAME([schema_id]) + '.'+OBJECT_NAME([parent_object_id]) = 'variablelist.{tableName.Replace("'", "''")}'");
                    commandText.AppendLine("EXEC (@SQL)");
                    commandText.AppendLine();

                    // Removal order matters: defaults were dropped above, dependent indexes are
                    // dropped next, and only then the columns. A column cannot be dropped while a
                    // default or an index still references it.
                    if (columnsToRemove.Any())
                    {
                        //Delete some columns
                        var mqttVariables = await Context.MqttVariables.Where(v => v.SharedVariableListId == sharedVariableListID && columnsToRemove.Contains(v.ColumnName)).ToListAsync();
                        // Bound MQTT variables are unlinked only in the tracked context. They are
                        // persisted by the first SaveChangesAsync, which is reached only if the
                        // batch succeeds.
                        foreach (MqttVariable mqttVariable in mqttVariables)
                        {
                            mqttVariable.SharedVariableListId = null;
                            Context.MqttVariables.Update(mqttVariable);
                        }

                        // Drop any non-clustered indexes that still reference the column being removed
                        // (otherwise SQL Server fails with 5074). Done with a single batched lookup so
                        // we don't issue N+1 queries against sys.indexes / sys.index_columns.
                        var dependentIndexNames = await GetDependentNonClusteredIndexNamesAsync(conn, sharedVariableList.Name, columnsToRemove).ConfigureAwait(false);
                        // The index lookup queries the live table under its old name, because the
                        // rename has not yet run. The DROP INDEX statements use the new name
                        // because they execute after the rename inside the batch.
                        foreach (string indexConstraintName in dependentIndexNames)
                        {
                            // Names are wrapped in QUOTENAME inside an N'' literal. Quotes are
                            // doubled once for that literal, and QUOTENAME adds the bracket
                            // escaping when the dynamic SQL is built.
                            commandText.AppendLine($"SET @SQL = N'DROP INDEX ' + QUOTENAME(N'{indexConstraintName.Replace("'", "''")}') + N' ON variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}')");
                            commandText.AppendLine("EXEC sp_executesql @SQL;");
                        }

                        // Each removed column is dropped with its own dynamic statement run
                        // through sp_executesql.
                        foreach (string columnToRemove in columnsToRemove)
                        {
                            commandText.AppendLine($"SET @SQL = N'ALTER TABLE variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}') + N' DROP COLUMN ' + QUOTENAME(N'{columnToRemove.Replace("'", "''")}')");
                            commandText.AppendLine("EXEC sp_executesql @SQL;");
                        }
                    }

                    //Rename some columns
                    var columnsToRename = columns.Where(p => !string.IsNullOrEmpty(p.OriginalName) && !p.Name.Equals(p.OriginalName, StringComparison.OrdinalIgnoreCase));
                    // A rename needs a non-empty OriginalName and a Name that differs ignoring
                    // case, so a case-only change is not renamed. The query is deferred and is
                    // re-evaluated against columns at each later Any and foreach.
                    foreach (var column in columnsToRename)
                    {
                        // Bound MQTT variables are matched by their stored column name, which is
                        // the old name, and are given the new name in the context.
                        var mqttVariables = await Context.MqttVariables.Where(v => v.SharedVariableListId == sharedVariableListID && v.ColumnName == column.OriginalName).ToListAsync();
                        foreach (MqttVariable mqttVariable in mqttVariables)
                        {
                            mqttVariable.ColumnName = column.Name;
                            Context.MqttVariables.Update(mqttVariable);
                        }
                        // The column is addressed under the new table name, because the table
                        // rename earlier in the batch has already executed by this point.
                        commandText.AppendLine($"EXEC sp_rename 'variablelist.[{tableName.Replace("]", "]]").Replace("'", "''")}].[{column.OriginalName.Replace("]", "]]").Replace("'", "''")}]', '{column.Name.Replace("'", "''")}', 'COLUMN';");
                    }

                    commandText.AppendLine();

                    //Add some columns
                    var columnsToAdd = columns.Where(p => string.IsNullOrEmpty(p.OriginalName));
                    // New columns are added NOT NULL with the type's default, so existing rows
                    // receive that value instead of failing the NOT NULL rule.
                    foreach (var column in columnsToAdd)
                    {
                        // The default literal from the helper has its quotes doubled because it is
                        // embedded in the N'' dynamic SQL string.
                        var defaultValue = (DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type)).Replace("'", "''");
                        commandText.AppendLine($"SET @SQL = N'ALTER TABLE variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}') + N' ADD ' + QUOTENAME(N'{column.Name.Replace("'", "''")}') + N' {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, column.MaxLength)} DEFAULT {defaultValue} NOT NULL';");
                        commandText.AppendLine($"EXEC sp_executesql @SQL;");
                    }

                    //Update/Alter some columns
                    var columnsToUpdate = columns.Where(p => !string.IsNullOrEmpty(p.OriginalName));
                    // Every kept column is processed here, whether or not its type or length
                    // changed. By this point in the batch each one already carries its new name.
                    foreach (var column in columnsToUpdate)
                    {
                        // A column whose type changes unlinks the variables bound to it. They are
                        // found by the name they are stored under, the column's OriginalName; the
                        // query returns the tracked instances of variables renamed just above.
                        if (!DataTableHelper.EqualsSqlDataTypeListColumnTypeEnum(existingTableStructure.Columns[column.OriginalName]?.DataType, column.Type))
                        {
                            // The DataColumnCollection name lookup returns null for an unknown
                            // name. The null-conditional then passes a null DataType to the
                            // comparison.
                            foreach (var mqttVariable in await Context.MqttVariables.Where(v => v.SharedVariableListId == sharedVariableListID && v.ColumnName == column.OriginalName).ToListAsync())
                            {
                                mqttVariable.SharedVariableListId = null;
                                Context.MqttVariables.Update(mqttVariable);
                            }
                        }

                        // A number-to-string change is not done with ALTER COLUMN. The value is
                        // rebuilt through the helper's conversion expression, so the stored text
                        // comes from that expression and not from SQL Server's implicit
                        // float-to-string conversion.
                        if (DataTableHelper.IsNumberToStringChange(existingTableStructure, column))
                        {
                            // The temporary column is named after the column's new name plus a
                            // fixed suffix, for example "Temp" becomes "Temp_pbnumtostr".
                            var tmp = column.Name + "_pbnumtostr";
                            var defaultValueTmp = (DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type)).Replace("'", "''");
                            // The expression refers to the column under its new name, with "]"
                            // doubled inside the brackets. Quotes are doubled afterwards for
                            // embedding in the dynamic string.
                            var convExpr = DataTableHelper.GetFloatToPlainStringSqlExpression("[" + column.Name.Replace("]", "]]") + "]").Replace("'", "''");
                            // The steps run in order: add the temporary column with the new type,
                            // fill it from the converted old values, drop the old column, and
                            // rename the temporary column to the final name.
                            commandText.AppendLine($"SET @SQL = N'ALTER TABLE variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}') + N' ADD ' + QUOTENAME(N'{tmp.Replace("'", "''")}') + N' {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, column.MaxLength)} DEFAULT {defaultValueTmp} NOT NULL';");
                            commandText.AppendLine($"EXEC sp_executesql @SQL;");
                            commandText.AppendLine($"SET @SQL = N'UPDATE variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}') + N' SET ' + QUOTENAME(N'{tmp.Replace("'", "''")}') + N' = {convExpr}';");
                            commandText.AppendLine($"EXEC sp_executesql @SQL;");
                            commandText.AppendLine($"SET @SQL = N'ALTER TABLE variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}') + N' DROP COLUMN ' + QUOTENAME(N'{column.Name.Replace("'", "''")}');");
                            commandText.AppendLine($"EXEC sp_executesql @SQL;");
                            // After this rename the converted column holds the final name and
                            // already has its type default from the ADD above. That is why this
                            // branch needs no separate ADD DEFAULT.
                            commandText.AppendLine($"EXEC sp_rename 'variablelist.[{tableName.Replace("]", "]]").Replace("'", "''")}].[{tmp.Replace("]", "]]").Replace("'", "''")}]', '{column.Name.Replace("'", "''")}', 'COLUMN';");
                        }
                        else
                        {
                            // ALTER COLUMN to NOT NULL fails on any NULL or unconvertible value,
                            // which sends the batch to CATCH and rolls back every earlier step.
                            commandText.AppendLine($"SET @SQL = N'ALTER TABLE variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}') + N' ALTER COLUMN ' + QUOTENAME(N'{column.Name.Replace("'", "''")}') + N' {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, column.MaxLength)} NOT NULL';");
                            commandText.AppendLine($"EXEC sp_executesql @SQL;");
                            var defaultValue = (DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type)).Replace("'", "''");
                            // Without a name, SQL Server generates the constraint name. The
                            // explicit-default step below therefore finds constraints by column
                            // rather than by name.
                            commandText.AppendLine($"SET @SQL = N'ALTER TABLE variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}') + N' ADD DEFAULT {defaultValue} FOR ' + QUOTENAME(N'{column.Name.Replace("'", "''")}');");
                            commandText.AppendLine($"EXEC sp_executesql @SQL;");
                        }
                    }

                    //Add default constraints for all columns with a default value
                    var columnsWithDefaultValue = columns.Where(p => p.DefaultValue != null);
                    // These variables are declared once for all columns. @TableObjId is resolved
                    // after every rename in the batch, so it points at the table under its new
                    // name.
                    commandText.AppendLine("DECLARE @ConstraintName nvarchar(200)");
                    commandText.AppendLine($"DECLARE @TablePath NVARCHAR(256) = N'variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}')");
                    commandText.AppendLine("DECLARE @TableObjId INT = OBJECT_ID(@TablePath)");
                    foreach (var column in columnsWithDefaultValue)
                    {
                        // SELECT assignment leaves the variable unchanged when no row matches.
                        // Resetting it first keeps a column without a default from reusing the
                        // previous column's constraint name.
                        commandText.AppendLine("SET @ConstraintName = NULL");
                        commandText.AppendLine("SELECT @ConstraintName = Name FROM SYS.DEFAULT_CONSTRAINTS");
                        commandText.AppendLine("WHERE PARENT_OBJECT_ID = @TableObjId");
                        commandText.AppendLine("AND PARENT_COLUMN_ID = (SELECT column_id FROM sys.columns");
                        commandText.AppendLine($"                        WHERE NAME = N'{column.Name.Replace("'", "''")}'");
                        commandText.AppendLine("                        AND object_id = @TableObjId)");
                        commandText.AppendLine("IF @ConstraintName IS NOT NULL");
                        commandText.AppendLine("BEGIN");
                        commandText.AppendLine("    SET @SQL = N'ALTER TABLE ' + @TablePath + N' DROP CONSTRAINT ' + QUOTENAME(@ConstraintName)");
                        commandText.AppendLine("    EXEC sp_executesql @SQL");
                        commandText.AppendLine("END");

                        // The user's default string is converted into a SQL literal for the
                        // column's type, and its quotes are doubled for the dynamic string. It
                        // replaces the type default added earlier for that column.
                        var defaultValue = DataTableHelper.GetSqlValueFromString(column.DefaultValue, column.Type).Replace("'", "''");
                        commandText.AppendLine($"SET @SQL = N'ALTER TABLE ' + @TablePath + N' ADD DEFAULT {defaultValue} FOR ' + QUOTENAME(N'{column.Name.Replace("'", "''")}')");
                        commandText.AppendLine($"EXEC sp_executesql @SQL;");
                    }

                    // COMMIT is the last statement in the TRY block, so nothing is committed
                    // unless every earlier statement succeeded.
                    commandText.AppendLine("COMMIT");
                    commandText.AppendLine("END TRY");
                    commandText.AppendLine("BEGIN CATCH");
                    commandText.AppendLine("ROLLBACK;");
                    commandText.AppendLine("THROW;");
                    commandText.AppendLine("END CATCH");

                    var commandString = commandText.ToString();
                    // The command runs with the SqlCommand default timeout, and the whole first
                    // batch is sent as one text.
                    await using (SqlCommand command = new SqlCommand(commandString, conn))
                    {
                        //Executes the full Transaction
                        await command.ExecuteNonQueryAsync();

                        //Test if we need to order the columns accordingly
                        int index = -1;
                        bool needColumnOrdering = false;
                        // The structure is re-read under the new name, since the first batch has
                        // committed any rename.
                        existingTableStructure = await GetDataTableStructureAsync(tableName, userId);
                        foreach (DataColumn column in existingTableStructure.Columns)
                        {
                            if (index == -1)
                            {
                                //skip id column
                                index++;
                                continue;
                            }

                            // For example, with physical order ID, A, C, B and requested order A,
                            // B, C, the second data column C differs from B, so the order is
                            // rebuilt.
                            if (!column.ColumnName.Equals(columns[index].Name, StringComparison.OrdinalIgnoreCase))
                            {
                                needColumnOrdering = true;
                                break;
                            }

                            index++;
                        }

                        // SQL Server appends added columns at the end. Re-creating every data
                        // column in list order therefore leaves them in the requested order after
                        // ID, which is not touched.
                        if (needColumnOrdering)
                        {
                            //Create all the stuff to reorder the columns
                            //It is not an optimal solution, but who cares...

                            commandText = new StringBuilder();

                            // The second batch is a separate transaction. If it fails, it rolls
                            // back alone and the first batch's changes stay committed.
                            commandText.AppendLine("BEGIN TRANSACTION");
                            commandText.AppendLine("BEGIN TRY");

                            commandText.AppendLine();

                            //Drop all default constraints on this table before deleting or renaming any columns (default constraints are bound to the column name instead of the column id)
                            commandText.AppendLine("DECLARE @SQL NVARCHAR(MAX)");
                            commandText.AppendLine("SET @SQL = N''");
                            // All default constraints are dropped again, including the explicit
                            // defaults set by the first batch. The rebuilt columns below carry
                            // only their type defaults.
                            commandText.AppendLine("SELECT @SQL = @SQL + N'ALTER TABLE [' + SCHEMA_NAME([schema_id]) + N'].[' + OBJECT_NAME([parent_object_id]) + N'] DROP CONSTRAINT [' + [name] + N'];' ");
                            commandText.AppendLine("FROM [sys].[default_constraints]");
                            commandText.AppendLine($"WHERE SCHEMA_NAME([schema_id]) + N'.' + OBJECT_NAME([parent_object_id]) = N'variablelist.{tableName.Replace("'", "''")}'");
                            commandText.AppendLine("EXEC (@SQL)");
                            commandText.AppendLine();

                            // The table path is computed once and reused by every statement in
                            // this batch.
                            commandText.AppendLine($"DECLARE @TablePath NVARCHAR(256) = N'variablelist.' + QUOTENAME(N'{tableName.Replace("'", "''")}')");

                            //Add the new data columns (all have a postfix "_d")
                            foreach (var column in columns)
                            {
                                var defaultValue = (DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type)).Replace("'", "''");
                                // The "_d" suffix is appended inside QUOTENAME, so a column "Temp"
                                // gets the copy [Temp_d].
                                commandText.AppendLine($"SET @SQL = N'ALTER TABLE ' + @TablePath + N' ADD ' + QUOTENAME(N'{column.Name.Replace("'", "''")}' + N'_d') + N' {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, column.MaxLength)} DEFAULT {defaultValue} NOT NULL'");
                                commandText.AppendLine($"EXEC sp_executesql @SQL;");
                            }

                            commandText.AppendLine();

                            //Copy the Data from the old to the new columns
                            foreach (var column in columns)
                            {
                                // Each copy is filled from its original column for all rows.
                                commandText.AppendLine($"SET @SQL = N'UPDATE ' + @TablePath + N' SET ' + QUOTENAME(N'{column.Name.Replace("'", "''")}' + N'_d') + N' = ' + QUOTENAME(N'{column.Name.Replace("'", "''")}')");
                                commandText.AppendLine($"EXEC sp_executesql @SQL;");
                            }

                            commandText.AppendLine();

                            //Drop the old data columns
                            foreach (var column in columns)
                            {
                                // Dropping the originals frees their names for the renames that
                                // follow.
                                commandText.AppendLine($"SET @SQL = N'ALTER TABLE ' + @TablePath + N' DROP COLUMN ' + QUOTENAME(N'{column.Name.Replace("'", "''")}')");
                                commandText.AppendLine($"EXEC sp_executesql @SQL;");
                            }

                            commandText.AppendLine();

                            //Rename the new data columns
                            int renameCounter = 0;
                            foreach (var column in columns)
                            {
                                // A T-SQL batch cannot DECLARE the same variable twice, so each
                                // rename gets a numbered variable. Three columns use @RenameOld0,
                                // @RenameOld1 and @RenameOld2.
                                commandText.AppendLine($"DECLARE @RenameOld{renameCounter} NVARCHAR(MAX) = @TablePath + N'.' + QUOTENAME(N'{column.Name.Replace("'", "''")}' + N'_d')");
                                commandText.AppendLine($"EXEC sp_rename @RenameOld{renameCounter}, N'{column.Name.Replace("'", "''")}', N'COLUMN';");
                                renameCounter++;
                            }

                            commandText.AppendLine();

                            commandText.AppendLine("COMMIT");
                            commandText.AppendLine("END TRY");
                            commandText.AppendLine("BEGIN CATCH");
                            commandText.AppendLine("ROLLBACK;");
                            commandText.AppendLine("THROW;");
                            commandText.AppendLine("END CATCH");

                            commandString = commandText.ToString();
                            // The second batch reuses the same open connection.
                            await using (SqlCommand batchCommand = new SqlCommand(commandString, conn))
                            {
                                await batchCommand.ExecuteNonQueryAsync();
                            }
                        }

                        // This flag decides whether the first SaveChangesAsync runs, covering
                        // renames, removals, new settings and filters.
                        bool updatedAnything = false;

                        // The validations, per-user column settings and permissions, with their
                        // column permissions, are loaded tracked. Edits to them are written by
                        // SaveChangesAsync without separate queries.
                        var columnValidations = await Context.SharedVariableListColumnValidations.Where(x => x.SharedVariableList.SharedVariableListId == sharedVariableListID).ToListAsync();

                        var columnSettings = await Context.SharedVariableListColumnUserSettings.Where(x => x.SharedVariableListId == sharedVariableListID).ToListAsync();

                        var oldSharedVariableListPermissions = await Context.SharedVariableListPermissions.Include(x => x.ColumnPermissions).Where(x => x.UserGroupSharedVariableList.SharedVariableListId == sharedVariableListID).ToListAsync();

                        //We have to rename the column everywhere were it exists before (columnUserSettings, columnValidations, columnPermissions)
                        // renamed columns
                        if (columnsToRename.Any())
                        {
                            // For each renamed column, the first column setting and the first
                            // validation matching the old name ignoring case take the new name. In
                            // each permission set, the first matching column permission is
                            // renamed.
                            foreach (var columnToRename in columnsToRename)
                            {
                                var renamedColumnSetting = columnSettings.FirstOrDefault(x => x.ColumnName.Equals(columnToRename.OriginalName, StringComparison.OrdinalIgnoreCase));
                                if (renamedColumnSetting != null)
                                {
                                    renamedColumnSetting.ColumnName = columnToRename.Name;
                                    Context.SharedVariableListColumnUserSettings.UpdateRange(new[] { renamedColumnSetting });
                                    updatedAnything = true;
                                }
                                var renamedColumnValidation = columnValidations.FirstOrDefault(x => x.ColumnName.Equals(columnToRename.OriginalName, StringComparison.OrdinalIgnoreCase));
                                if (renamedColumnValidation != null)
                                {
                                    renamedColumnValidation.ColumnName = columnToRename.Name;
                                    Context.SharedVariableListColumnValidations.UpdateRange(new[] { renamedColumnValidation });
                                    updatedAnything = true;
                                }
                                // Each permission set is searched separately, so several sets can
                                // each have one column permission renamed.
                                if (oldSharedVariableListPermissions != null)
                                {
                                    // ReSharper disable once LoopCanBeConvertedToQuery
                                    foreach (var sharedVariableListPermission in oldSharedVariableListPermissions)
                                    {
                                        var updatedColumnPermission = sharedVariableListPermission.ColumnPermissions.FirstOrDefault(x => x.ColumnName.Equals(columnToRename.OriginalName, StringComparison.OrdinalIgnoreCase));
                                        if (updatedColumnPermission != null)
                                        {
                                            updatedColumnPermission.ColumnName = columnToRename.Name;
                                            Context.Update(updatedColumnPermission);
                                            updatedAnything = true;
                                        }
                                    }
                                }
                            }
                        }

                        // deleted columns
                        if (columnsToRemove.Any())
                        {
                            // The tracked flag ensures the remaining settings are renumbered only
                            // when a setting was actually removed.
                            bool removedSomeColumnSettings = false;
                            // ReSharper disable once LoopCanBeConvertedToQuery
                            foreach (var columnToRemove in columnsToRemove)
                            {
                                // RemoveAll drops settings of the removed column from the
                                // in-memory list only, matching the name exactly and
                                // case-sensitively. The rest of the list is then marked for
                                // update.
                                if (columnSettings.RemoveAll(s => s.ColumnName.Equals(columnToRemove)) > 0)
                                {
                                    Context.SharedVariableListColumnUserSettings.UpdateRange(columnSettings);
                                    updatedAnything = true;
                                    removedSomeColumnSettings = true;
                                }

                                var removedSomeColumnPermissions = false;
                                var removedColumnPermissions = new List<SharedVariableListColumnPermissions>();
                                // Column permissions of the removed column are collected across
                                // every permission set, matching the name exactly, and are removed
                                // together afterwards.
                                foreach (var sharedVariableListPermissions in oldSharedVariableListPermissions)
                                {
                                    var columnPermissionsToRemove = sharedVariableListPermissions.ColumnPermissions.Where(p => p.ColumnName.Equals(columnToRemove));
                                    removedColumnPermissions.AddRange(columnPermissionsToRemove);
                                    removedSomeColumnPermissions = true;
                                }

                                if (removedSomeColumnPermissions)
                                {
                                    //You can not remove removedColumnPermissions from sharedVariableListPermissions.ColumnPermissions within the loop (would throw something about collection was modified). So we first have to collect all, and than remove them afterwards
                                    //See above: foreach (var sharedVariableListPermissions in oldSharedVariableListPermissions)
                                    Context.RemoveRange(removedColumnPermissions.Cast<object>());
                                    updatedAnything = true;
                                }
                            }

                            if (removedSomeColumnSettings)
                            {
                                // The remaining settings of all users are renumbered together from
                                // 0 by their current DisplayIndex. For example, indexes 0, 2 and 5
                                // become 0, 1 and 2. Settings with no index sort first.
                                columnSettings.Sort((a, b) => Nullable.Compare(a.DisplayIndex, b.DisplayIndex));
                                for (int i = 0; i < columnSettings.Count; i++)
                                {
                                    columnSettings.ElementAt(i).DisplayIndex = i;
                                }
                                // ReSharper disable once PossibleMultipleEnumeration
                                Context.SharedVariableListColumnUserSettings.UpdateRange(columnSettings);
                            }
                        }

                        // new columns
                        if (columnsToAdd.Any())
                        {
                            // ReSharper disable once PossibleMultipleEnumeration
                            var userSettingsWithAllIndexes = columnSettings.GroupBy(s => s.UserId).Where(g => g.All(s => s.DisplayIndex.HasValue));
                            // Only users whose settings all have a DisplayIndex receive settings
                            // for new columns. A user with any null index, or with no settings for
                            // this list, gets none.
                            var maxDisplayIndexesPerUser = new Dictionary<int, int>();
                            foreach (var userGroup in userSettingsWithAllIndexes)
                            {
                                // Every setting in these groups has an index, so Max is never null
                                // here; the -1 fallback would make the first new index 0.
                                var maxDisplayIndex = userGroup.Max(s => s.DisplayIndex) ?? -1;
                                maxDisplayIndexesPerUser.Add(userGroup.Key, maxDisplayIndex);
                            }
                            // Each new column is appended after a user's current highest index,
                            // and the stored maximum is advanced. A user with maximum 4 and two
                            // new columns gets indexes 5 and 6.
                            foreach (var columnToAdd in columnsToAdd)
                            {
                                foreach (var maxDisplayIndexPerUser in maxDisplayIndexesPerUser)
                                {
                                    int newIndex = maxDisplayIndexPerUser.Value + 1;
                                    // New settings start with width and sort order -1 and are
                                    // visible.
                                    SharedVariableListColumnUserSettings newSetting = new SharedVariableListColumnUserSettings()
                                    {
                                        UserId = maxDisplayIndexPerUser.Key,
                                        SharedVariableListId = sharedVariableListID,
                                        ColumnName = columnToAdd.Name,
                                        DisplayIndex = newIndex,
                                        Width = -1,
                                        SortOrder = -1,
                                        Visible = true
                                    };
                                    // ReSharper disable once PossibleMultipleEnumeration
                                    columnSettings.Add(newSetting);
                                    maxDisplayIndexesPerUser[maxDisplayIndexPerUser.Key] = newIndex;
                                    updatedAnything = true;
                                }
                            }
                            // ReSharper disable once PossibleMultipleEnumeration
                            Context.SharedVariableListColumnUserSettings.UpdateRange(columnSettings);
                        }

                        // remove filters on every change
                        var filters = await Context.SharedVariableListUserSettings.Where(x => x.SharedVariableListId == sharedVariableListID).ToListAsync();
                        // Filters are cleared on any column change. columnsToUpdate contains every
                        // kept column, so any request that keeps at least one existing column
                        // clears all users' filters.
                        if (filters != null)
                        {
                            if (columnsToAdd.Any() || columnsToUpdate.Any() || columnsToRename.Any() || columnsToRemove.Any())
                            {
                                updatedAnything = true;
                                filters.ForEach(u => u.FilterJson = null);
                                Context.SharedVariableListUserSettings.UpdateRange(filters);
                            }
                        }

                        // finish
                        if (updatedAnything)
                        {
                            // This one save persists the MQTT unlinks and renames tracked before
                            // the batch, together with the settings, permissions and filter
                            // changes.
                            await Context.SaveChangesAsync();
                        }

                        // The flag is reused to decide whether the validation changes need a
                        // second save.
                        updatedAnything = false;

                        //Add / Remove / Update validations
                        foreach (var column in columns)
                        {
                            // Validations are matched by the new name. Renamed validations were
                            // saved under the new name just above, so they are found here.
                            var existingValidation = columnValidations.FirstOrDefault(x => x.ColumnName.Equals(column.Name, StringComparison.OrdinalIgnoreCase));
                            // With no requested validation type, an existing validation is
                            // deleted.
                            if (column.ValidationType == null && existingValidation != null)
                            {
                                updatedAnything = true;
                                Context.SharedVariableListColumnValidations.Remove(existingValidation);
                            }
                            // With a requested type and no existing validation, a new one is
                            // created from the entry's validation fields.
                            if (column.ValidationType != null && existingValidation == null)
                            {
                                updatedAnything = true;
                                Context.SharedVariableListColumnValidations.Add(new SharedVariableListColumnValidation()
                                {
                                    SharedVariableListId = sharedVariableListID,
                                    ColumnName = column.Name,
                                    ValidationType = column.ValidationType,
                                    ValidationValue = column.ValidationValue,
                                    ValidationListId = column.ValidationListId,
                                    ValidationListColumnName = column.ValidationListColumnName
                                });
                            }
                            // With both present, the existing validation's four fields are
                            // overwritten with the entry's values, even if they are unchanged.
                            if (column.ValidationType != null && existingValidation != null)
                            {
                                updatedAnything = true;
                                existingValidation.ValidationType = column.ValidationType;
                                existingValidation.ValidationValue = column.ValidationValue;
                                existingValidation.ValidationListId = column.ValidationListId;
                                existingValidation.ValidationListColumnName = column.ValidationListColumnName;
                            }
                        }

                        // finish
                        if (updatedAnything)
                        {
                            // The second save writes only the validation additions, removals and
                            // updates made in the loop above.
                            await Context.SaveChangesAsync();
                        }
                    }
                }
            }
            else
            {
                // No SQL has run at this point, but the cache invalidation and the first object ID
                // refresh have already happened.
                throw new Exception(ResourcesHelper.GetValue("_General_TheTableDoesNotExist"));
            }

            // This second refresh runs only when the update finished without an exception.
            await UpdateVariableListDBObjectIDsAsync();
        }
    }
}
