/*
 * Saves the changed, new and deleted rows of one table in the variablelist schema as a single SQL
 * Server transaction, and returns the IDs the database assigns to new rows. Rows with a positive
 * key become UPDATE statements and the other rows become INSERT statements that output the new ID.
 * Several statements are joined into one command for each batch, and all cell values travel as
 * parameters. Deletes run after every batch has been saved. If any step fails, everything is
 * rolled back and the exception is rethrown.
 */
using Microsoft.Data.SqlClient;

using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// The keys of rows are row IDs, with zero or below marking a new row. The result holds
        /// only the IDs of inserted rows, in the order they were inserted, and is empty when no
        /// rows are new.
        /// </summary>
        public async Task<List<long>> SaveVariableListRows(Dictionary<long, List<SharedVariableListDataRowItemModel>> rows, string tableName, int[] deletedRowIDs)
        {
            List<long> rowIDs = new List<long>();
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // Every batch command and every delete command is enlisted in this one transaction, so
            // a failure partway through leaves no partial save.
            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync();
            try
            {
                // Each row uses one parameter per cell, plus one for an update's ID, so this keeps
                // a batch near 2000 parameters, under the SQL Server limit of 2100. The cell count
                // of the first row is taken to hold for all rows. For example, 10 cells give 181
                // rows per batch.
                var batchSize = 2000 / (rows.Count > 0 ? rows.First().Value.Count + 1 : 1);
                // Batches are cut from the dictionary's enumeration order before any sorting, so
                // the ordering below applies only within a batch.
                var batchedRows = rows.Batch(batchSize);

                foreach (var batch in batchedRows)
                {
                    StringBuilder sb = new StringBuilder();
                    // Sorting keys from high to low puts the updates first, then the new rows from
                    // 0 downward. For example, keys 5, -1 and -2 run as update 5, insert -1,
                    // insert -2, and the returned IDs follow that insert order.
                    var orderedRows = batch.OrderByDescending(p => p.Key).ToDictionary(x => x.Key, x => x.Value);
                    Dictionary<string, object> parameter = new Dictionary<string, object>();
                    // Parameter names restart at @P1 in each batch because each batch is its own
                    // command.
                    var parameterCounter = 0;
                    // This flag decides whether the command is read for OUTPUT results or simply
                    // executed.
                    var newRowsExisting = false;

                    foreach (var row in orderedRows)
                    {
                        if (row.Key > 0)
                        {
                            sb.AppendLine($"UPDATE variablelist.{DataTableHelper.QuoteIdentifier(tableName)}");
                            sb.AppendLine("SET");

                            foreach (var cell in row.Value)
                            {
                                var comma = ",";
                                if (row.Value.IndexOf(cell) == row.Value.Count - 1) comma = "";

                                // The counter goes up across all rows in the batch, so each
                                // statement's parameters stay distinct within the shared command.
                                var parameterName = "@P" + ++parameterCounter;

                                var value = DataTableHelper.GetSqlValue(cell, true);
                                parameter.Add(parameterName, value);

                                sb.AppendLine($"{DataTableHelper.QuoteIdentifier(cell.ColumnName)} = {parameterName}{comma}");
                            }

                            // The row ID is bound as a parameter after the row's cells, so an
                            // update with n cells uses n+1 parameters, which matches the batch
                            // size estimate.
                            var idParameterName = "@P" + ++parameterCounter;
                            var id = row.Key;
                            parameter.Add(idParameterName, id);

                            sb.AppendLine($"WHERE ID = {(idParameterName)}");
                        }
                        else
                        {
                            //new row
                            newRowsExisting = true;

                            sb.AppendLine($"INSERT INTO variablelist.{DataTableHelper.QuoteIdentifier(tableName)} (");
                            foreach (var cell in row.Value)
                            {
                                var comma = ",";
                                if (row.Value.IndexOf(cell) == row.Value.Count - 1) comma = "";

                                sb.Append($"{DataTableHelper.QuoteIdentifier(cell.ColumnName)}{comma} ");
                            }
                            sb.Append(")");
                            // OUTPUT INSERTED.ID makes each INSERT return a one-column result set
                            // that holds the generated ID. The reader below gathers these.
                            sb.AppendLine($"OUTPUT INSERTED.ID");
                            sb.AppendLine($" VALUES (");

                            foreach (var cell in row.Value)
                            {
                                var comma = ",";
                                if (row.Value.IndexOf(cell) == row.Value.Count - 1) comma = "";

                                var value = DataTableHelper.GetSqlValue(cell, true);

                                var parameterName = "@P" + ++parameterCounter;
                                parameter.Add(parameterName, value);
                                sb.Append($"{parameterName}{comma}");
                            }

                            sb.Append(")");
                            sb.AppendLine("");
                        }
                    }

                    var sql = sb.ToString();

                    await using var command = new SqlCommand(sql, connection, transaction);
                    command.CommandTimeout = ImportCommandTimeoutSeconds;

                    foreach (var p in parameter)
                        command.Parameters.AddWithValue(p.Key, p.Value);

                    // UPDATE statements return no result sets, so a batch made only of updates
                    // needs just a non-query execution.
                    if (newRowsExisting)
                    {
                        // With several statements in one command, the reader produces one result
                        // set for each INSERT, in the order of the statements.
                        await using var reader = await command.ExecuteReaderAsync();

                        //iterate the result sets in the batch
                        do
                        {
                            //ignore resultsets with more than one column
                            if (reader.FieldCount == 1)
                            {
                                //iterate each row in the result set
                                while (await reader.ReadAsync())
                                {
                                    //take the first column as the new ID
                                    var newId = Convert.ToInt64(reader.GetValue(0));
                                    rowIDs.Add(newId);
                                }
                            }
                        //move to the nect result set, until at the end
                        } while (await reader.NextResultAsync());
                    }
                    else
                    {
                        // A batch made only of updates has no IDs to collect.
                        await command.ExecuteNonQueryAsync();
                    }
                }

                // Deletes run after all inserts and updates, inside the same transaction.
                if (deletedRowIDs.Length > 0)
                {
                    //delete rows
                    for (var i = 0; i < deletedRowIDs.Length; i += 1000)
                    {
                        int parameterCounter = 0;
                        // rowsCount is the exclusive end of this chunk. For example, 2500 IDs give
                        // the ranges 0–999, 1000–1999 and 2000–2499.
                        var rowsCount = Math.Min((i + 1000), deletedRowIDs.Length);

                        StringBuilder sb = new StringBuilder();
                        var parameter = new Dictionary<string, object>();
                        // Each ID gets its own DELETE statement and parameter, so a chunk uses at
                        // most 1000 parameters.
                        for (var row = i; row < rowsCount; row++)
                        {
                            var parameterName = "@P" + ++parameterCounter;
                            var id = deletedRowIDs[row];
                            parameter.Add(parameterName, id);

                            sb.AppendLine($"DELETE FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)} WHERE ID={(parameterName)}");
                        }

                        await using SqlCommand sqlCommand = new SqlCommand(sb.ToString(), connection, transaction);
                        sqlCommand.CommandTimeout = ImportCommandTimeoutSeconds;
                        foreach (var p in parameter)
                            sqlCommand.Parameters.AddWithValue(p.Key, p.Value);

                        await sqlCommand.ExecuteNonQueryAsync();
                    }
                }

                // IDs are returned only after the commit succeeds, so callers never see IDs from
                // rolled-back inserts.
                await transaction.CommitAsync();
                return rowIDs;
            }
            catch (Exception)
            {
                // The rollback undoes every batch and delete run so far, and throw keeps the
                // original exception and its stack trace for the caller.
                await transaction.RollbackAsync();
                throw;
            }
        }
    }
}
