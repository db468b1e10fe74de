/*
 * Deletes a shared variable list together with its dependent rows and its data table, and measures
 * the longest text stored in each nvarchar column of that table. Deletion builds one T-SQL batch
 * that runs every delete and the table drop inside a single transaction, rolling back and
 * rethrowing on any error. The max-character lookup reads the list's Name, uses it as the table
 * name in the variablelist schema, collects that table's nvarchar columns from INFORMATION_SCHEMA,
 * and then computes per-column maxima in one grouped query. Each method opens its own connection
 * from _connectionString.
 */
using Microsoft.Data.SqlClient;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// The IDs are passed as parameters, while the table name is written into the SQL text. The
        /// group row is removed only when shouldDeleteGroup is true.
        /// </summary>
        public async Task<bool> DeleteSharedVariableListDUsingSqlAsync(string tableName, bool shouldDeleteGroup, int sharedVariableListID, int sharedVariableListGroupId)
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            var sqlBuilder = new StringBuilder();

            // If any statement fails, control jumps to CATCH, which rolls back every earlier
            // delete, and THROW re-raises the error to the caller.
            sqlBuilder.AppendLine("BEGIN TRANSACTION");
            sqlBuilder.AppendLine("BEGIN TRY");

            // This delete must run before the ones that follow, because its nested subqueries
            // reach column permissions through SharedVariableListPermissions and
            // UserGroupSharedVariableLists. If those rows were deleted first, these rows would no
            // longer match and would be left behind.
            sqlBuilder.AppendLine(@"
                            DELETE FROM [dbo].[SharedVariableListColumnPermissions]
                            WHERE [SharedVariableListPermissionsID] IN (
                                SELECT [SharedVariableListPermissionsID]
                                FROM [dbo].[SharedVariableListPermissions]
                                WHERE [UserGroupSharedVariableListID] IN (
                                    SELECT [UserGroupSharedVariableListID]
                                    FROM [dbo].[UserGroupSharedVariableLists]
                                    WHERE [SharedVariableListID] = @SharedVariableListID));");

            sqlBuilder.AppendLine(@"
                            DELETE FROM [dbo].[SharedVariableListPermissions]
                            WHERE [UserGroupSharedVariableListID] IN (
                                SELECT [UserGroupSharedVariableListID]
                                FROM [dbo].[UserGroupSharedVariableLists]
                                WHERE [SharedVariableListID] = @SharedVariableListID
                            );");

            sqlBuilder.AppendLine("DELETE FROM [dbo].[SharedVariableListColumnUserSettings] WHERE [SharedVariableListID] = @SharedVariableListID;");
            sqlBuilder.AppendLine("DELETE FROM [dbo].[SharedVariableListUserSettings] WHERE [SharedVariableListID] = @SharedVariableListID;");
            sqlBuilder.AppendLine("DELETE FROM [dbo].[SharedVariableListColumnValidations] WHERE [SharedVariableListID] = @SharedVariableListID;");
            // This also clears validation rows that refer to this list through ValidationListID,
            // not just rows keyed by SharedVariableListID.
            sqlBuilder.AppendLine("DELETE FROM [dbo].[SharedVariableListColumnValidations] WHERE [ValidationListID] = @SharedVariableListID;");
            sqlBuilder.AppendLine("DELETE FROM [dbo].UserGroupSharedVariableLists WHERE [SharedVariableListID] = @SharedVariableListID");
            sqlBuilder.AppendLine("DELETE FROM [dbo].[SharedVariableLists] WHERE [SharedVariableListID] = @SharedVariableListID");

            if (shouldDeleteGroup)
            {
                sqlBuilder.AppendLine("DELETE FROM [dbo].[SharedVariableListGroups] WHERE [SharedVariableListGroupID] = @SharedVariableListGroupID");
            }

            // OBJECT_ID with type 'U' turns the drop into a no-op when no such user table exists.
            // Because the drop runs inside the transaction, a failing drop also undoes all the
            // deletes.
            sqlBuilder.AppendLine($"IF OBJECT_ID('variablelist.{DataTableHelper.QuoteIdentifier(tableName)}', 'U') IS NOT NULL DROP TABLE variablelist.{DataTableHelper.QuoteIdentifier(tableName)};");
            sqlBuilder.AppendLine("COMMIT");
            sqlBuilder.AppendLine("END TRY");
            sqlBuilder.AppendLine("BEGIN CATCH");
            sqlBuilder.AppendLine("ROLLBACK;");
            sqlBuilder.AppendLine("THROW;");
            sqlBuilder.AppendLine("END CATCH");

            var sql = sqlBuilder.ToString();

            await using var deleteCommand = new SqlCommand(sql, connection);

            deleteCommand.Parameters.AddWithValue("@SharedVariableListID", sharedVariableListID);
            deleteCommand.Parameters.AddWithValue("@SharedVariableListGroupID", sharedVariableListGroupId);

            await deleteCommand.ExecuteNonQueryAsync();

            // The method returns true whenever the batch completes; an error re-raised by THROW
            // surfaces as an exception from ExecuteNonQueryAsync instead of a false result.
            return true;
        }

        /// <summary>
        /// Maps each nvarchar column name to the length, in characters, of its longest value. The
        /// result is empty when the list has no name, no nvarchar columns or no rows.
        /// </summary>
        public async Task<Dictionary<string, int>> GetColumnMaxCharsAsync(int sharedVariableListID)
        {
            var columnMaxChars = new Dictionary<string, int>();

            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            string tableName;

            await using (var cmdName = new SqlCommand(
                "SELECT Name FROM SharedVariableLists WHERE SharedVariableListID = @id",
                connection))
            {
                cmdName.Parameters.AddWithValue("@id", sharedVariableListID);

                // ExecuteScalarAsync yields null when no row matches and DBNull when Name is NULL;
                // the as cast turns both into null, so the check below returns an empty result.
                tableName = (await cmdName.ExecuteScalarAsync()) as string;
            }

            if (string.IsNullOrEmpty(tableName))
                return columnMaxChars;

            var columnNames = new List<string>();

            // Only nvarchar columns are read, which is what makes halving DATALENGTH below give a
            // character count.
            await using (var cmdCols = new SqlCommand(
                "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = 'variablelist' AND TABLE_NAME = @t AND DATA_TYPE = 'nvarchar'",
                connection))
            {
                cmdCols.Parameters.AddWithValue("@t", tableName);

                await using (var columnReader = await cmdCols.ExecuteReaderAsync())
                {
                    while (await columnReader.ReadAsync())
                        columnNames.Add((string)columnReader["COLUMN_NAME"]);
                }
            }

            if (columnNames.Count == 0)
                return columnMaxChars;

            // Each column becomes a name literal paired with its length. Quotes are doubled inside
            // the N'' literal and closing brackets are doubled inside the brackets, so a column
            // a]b becomes [a]]b]. DATALENGTH counts two bytes per UTF-16 code unit, so 'abc' gives
            // 6 / 2 = 3.
            var values = columnNames.Select(c =>
                $"(N'{c.Replace("'", "''")}', DATALENGTH([{c.Replace("]", "]]")}]) / 2)");

            string safeTableName = tableName.Replace("]", "]]");

            // CROSS APPLY VALUES turns each table row into one row per column, and GROUP BY with
            // MAX keeps the longest value for each column. An empty table produces no rows, so the
            // dictionary stays empty.
            var sql = $"SELECT v.ColumnName, MAX(v.MaxChars) AS MaxChars FROM variablelist.[{safeTableName}] CROSS APPLY (VALUES {string.Join(",", values)}) v(ColumnName, MaxChars) GROUP BY v.ColumnName";

            await using var cmd = new SqlCommand(sql, connection);

            await using var reader = await cmd.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                var col = (string)reader["ColumnName"];
                // MAX is NULL when every value in a column is NULL; that case is stored as 0.
                columnMaxChars[col] =
                    reader["MaxChars"] == DBNull.Value
                    ? 0
                    : Convert.ToInt32(reader["MaxChars"]);
            }

            return columnMaxChars;
        }
    }
}
