/*
 * Reads rows from a user group's shared variable list tables in the variablelist schema into a
 * DataTable, using one of three paths. A filter that carries a raw SQL script is validated against
 * the names of the lists linked to the group, and the formatted script is then run. A filter
 * without a script builds a parameterised SELECT from its column list, condition blocks, sort
 * column and paging values. No filter at all returns the table ordered by ID. The structured and
 * unfiltered paths first require the named table to be linked to the group, and they throw a
 * localized error otherwise.
 */
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// Paging on the structured filter path works like this: maxRows alone gives SELECT TOP,
        /// and once skipRows is set OFFSET/FETCH is used instead. For example, maxRows 50 with no
        /// skipRows yields TOP 50, while skipRows 100 with maxRows 50 yields OFFSET 100 ROWS FETCH
        /// NEXT 50 ROWS ONLY and no TOP.
        /// </summary>
        public async Task<DataTable> GetTableAsync(string userGroupKey, string tableName,
            FilterOptionModel? filterOptionModel, bool isAscendingOrder = true, int? maxRows = null, int? skipRows = null)
        {
            // Stays false for an empty table name, which sends the structured and unfiltered paths
            // to the final throw; the script path never reads it.
            var tableExists = false;
            if (!string.IsNullOrEmpty(tableName))
            {
                // Group keys and list names are compared lower-cased, so 'Sales' and 'SALES' match
                // the same group or list.
                var userGroup = await Context.UserGroups.Where(p => p.Key.ToLower() == userGroupKey.ToLower())
                    .Include(p => p.UserGroupSharedVariableLists).ThenInclude(p => p.SharedVariableList)
                    .FirstOrDefaultAsync();
                tableExists = userGroup.UserGroupSharedVariableLists.Any(p => p.SharedVariableList?.Name.ToLower() == tableName.ToLower());
            }

            if (filterOptionModel != null)
            {
                if (!string.IsNullOrEmpty(filterOptionModel.SqlScript))
                {
                    var userGroup = await Context.UserGroups.Where(p => p.Key.ToLower() == userGroupKey.ToLower())
                        .Include(p => p.UserGroupSharedVariableLists).ThenInclude(p => p.SharedVariableList)
                        .FirstOrDefaultAsync();

                    // Only the lists linked to this group are passed as allowed tables, so the
                    // validator checks the script's references against them.
                    List<string> accessableTables = userGroup.UserGroupSharedVariableLists.Select(p => p.SharedVariableList.Name).ToList();
                    var queryValidation = TSqlHelper.ValidateHubListFilterSqlScript(filterOptionModel.SqlScript, accessableTables);

                    // All validation messages are joined with newlines into one exception, so
                    // nothing executes when any error is reported.
                    if (queryValidation.Errors?.Count > 0)
                    {
                        throw new Exception(string.Join(Environment.NewLine, queryValidation.Errors));
                    }

                    await using var connection = new SqlConnection(_connectionString);
                    await connection.OpenAsync().ConfigureAwait(false);
                    // The validator's formatted script, not the caller's original text, is what
                    // runs.
                    var queryString = queryValidation.FormattedSqlScript;
                    await using var command = new SqlCommand(queryString, connection);

                    await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
                    var dataTable = new DataTable();
                    dataTable.Load(reader);

                    return dataTable;
                }
                else
                {
                    if (tableExists)
                    {
                        var dataTable = new DataTable();

                        await using var connection = new SqlConnection(_connectionString);

                        await connection.OpenAsync().ConfigureAwait(false);
                        // WHERE 1 = 0 returns no rows but loads the table's columns and their
                        // types into dataTable, which the condition loops below use to look up
                        // each column's DataType.
                        var queryStringInit = $"SELECT * FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)}  WHERE 1 = 0";
                        await using var schemaCommand = new SqlCommand(queryStringInit, connection);

                        await using var readerInit = await schemaCommand.ExecuteReaderAsync().ConfigureAwait(false);
                        dataTable.Load(readerInit);

                        var sqlBuilderData = new StringBuilder();
                        // Filled across all condition items by GetSqlOperator and attached to the
                        // command before execution, so the generated text and this list must come
                        // from the same build.
                        var parameters = new List<SqlParameter>();

                        if (filterOptionModel.VariableListFilterConditionModel != null)
                        {
                            // WHERE is emitted only when at least one AND item or OR block exists,
                            // so an empty condition model adds no clause.
                            if (filterOptionModel.VariableListFilterConditionModel?.AndBlockConditionItems?.Count > 0 ||
                                filterOptionModel.VariableListFilterConditionModel?.OrBlockItems?.Count > 0)
                            {
                                sqlBuilderData.AppendLine("WHERE");
                            }

                            if (filterOptionModel.VariableListFilterConditionModel?.AndBlockConditionItems?.Count > 0)
                            {
                                var setter = "";
                                sqlBuilderData.AppendLine(" (");
                                // Items are joined with AND, and setter is empty for the first
                                // item so no operator leads. Each LeftValue must name a column
                                // from the schema loaded above, since its type is read from
                                // dataTable.Columns.
                                foreach (var andBlockItem in filterOptionModel.VariableListFilterConditionModel
                                             .AndBlockConditionItems)
                                {
                                    sqlBuilderData.AppendLine(
                                        $"{setter} {DataTableHelper.QuoteIdentifier(andBlockItem.LeftValue)} " +
                                        $"{DataTableHelper.GetSqlOperator(andBlockItem.Operator, dataTable.Columns[andBlockItem.LeftValue].DataType, andBlockItem.RightValue, parameters)}");
                                    setter = " AND ";
                                }

                                sqlBuilderData.AppendLine(") ");
                            }

                            // For example, AND items A, B and OR blocks [C] and [D, E] produce
                            // WHERE ( A AND B ) OR ( ( C ) OR ( D AND E ) ); each block is
                            // parenthesised so AND binds inside it.
                            if (filterOptionModel.VariableListFilterConditionModel?.OrBlockItems?.Count > 0)
                            {
                                if (
                                    filterOptionModel.VariableListFilterConditionModel?.AndBlockConditionItems?.Count >
                                    0)
                                {
                                    sqlBuilderData.AppendLine(" OR ");
                                }

                                var setter = "";
                                sqlBuilderData.AppendLine(" (");
                                foreach (var orBlockItem in filterOptionModel.VariableListFilterConditionModel
                                             .OrBlockItems)
                                {
                                    var concatSetter = "";
                                    sqlBuilderData.AppendLine(setter);
                                    sqlBuilderData.AppendLine(" (");
                                    foreach (var andBlockItem in orBlockItem.AndBlockConditionItems)
                                    {
                                        sqlBuilderData.AppendLine(
                                            $"{concatSetter} {DataTableHelper.QuoteIdentifier(andBlockItem.LeftValue)} " +
                                            $"{DataTableHelper.GetSqlOperator(andBlockItem.Operator, dataTable.Columns[andBlockItem.LeftValue].DataType, andBlockItem.RightValue, parameters)}");
                                        concatSetter = " AND ";
                                    }

                                    sqlBuilderData.AppendLine(") ");
                                    setter = " OR ";
                                }

                                sqlBuilderData.AppendLine(") ");
                            }
                        }

                        // Requested columns are quoted; an empty list falls back to every column
                        // from the schema query, in schema order.
                        var columns = filterOptionModel.Columns
                            .Select(c => DataTableHelper.QuoteIdentifier(c) ?? "").ToList();
                        if (columns.Count == 0)
                        {
                            columns.AddRange(
                                dataTable.Columns.Cast<DataColumn>().Select(x => DataTableHelper.QuoteIdentifier(x.ColumnName) ?? "").ToArray());
                        }

                        var selectString = string.Join(", ", columns);
                        // Sorting defaults to the ID column when no sort column is given, so an
                        // ORDER BY is always present, which SQL Server requires for the
                        // OFFSET/FETCH below.
                        var primaryColumn = string.IsNullOrEmpty(filterOptionModel.SortColumn)
                            ? "ID"
                            : filterOptionModel.SortColumn;
                        var orderBys = $" ORDER BY {DataTableHelper.QuoteIdentifier(primaryColumn)} {(isAscendingOrder ? "" : "Desc")}";

                        var query = new StringBuilder();
                        // TOP is used only when maxRows is set without skipRows; with skipRows the
                        // row limit moves to FETCH NEXT.
                        query.AppendLine($"SELECT {(maxRows.HasValue && !skipRows.HasValue ? $"TOP {maxRows}" : "")} ");
                        query.AppendLine(selectString);
                        query.AppendLine($"FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)} WITH (NOLOCK) ");
                        query.AppendLine(sqlBuilderData.ToString());
                        query.AppendLine(orderBys);

                        // skipRows 0 still emits OFFSET 0 ROWS, and skipRows without maxRows
                        // returns every row after the offset.
                        if (skipRows.HasValue)
                        {
                            query.AppendLine($"OFFSET {skipRows.Value} ROWS");
                            if (maxRows.HasValue) query.AppendLine($"FETCH NEXT {maxRows.Value} ROWS ONLY");
                        }

                        var queryString = query.ToString();
                        await using var dataConnection = new SqlConnection(_connectionString);
                        await dataConnection.OpenAsync().ConfigureAwait(false);
                        await using var command = new SqlCommand(queryString, connection);

                        command.Parameters.AddRange(parameters.ToArray());
                        await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
                        // A fresh table replaces the schema-only one, so the result holds only the
                        // selected columns and matching rows.
                        dataTable = new DataTable();
                        dataTable.Load(reader);

                        return dataTable;
                    }
                }
            }
            else
            {
                if (tableExists)
                {
                    await using var connection = new SqlConnection(_connectionString);
                    await connection.OpenAsync().ConfigureAwait(false);
                    // This path applies maxRows through TOP and always orders by ID; skipRows is
                    // not used here.
                    var query =
                        $"SELECT {(maxRows.HasValue ? $"TOP {maxRows}" : "")} * FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)} {(tableExists == false ? " WHERE 1 = 0" : "")} ORDER BY ID {(isAscendingOrder ? "" : "Desc")}";
                    await using var command = new SqlCommand(query, connection);

                    await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
                    var dataTable = new DataTable();
                    dataTable.Load(reader);

                    return dataTable;
                }
            }

            // Reached when no table name was given or the table is not linked to the group on a
            // path that needs it; the localized message is formatted with tableName.
            throw new Exception(
                ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
        }
    }
}
