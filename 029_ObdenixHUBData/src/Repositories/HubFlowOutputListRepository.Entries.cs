/*
 * Returns one page of rows from a table in the flowlist schema that belongs to the user. It also
 * returns the number of rows that match the filters and the filter entries that could not be
 * turned into SQL. It first checks, through GetUserHubFlowOutputListsQuery, that the user has a
 * list whose DbObjectName matches the table name regardless of case, and throws otherwise. Filter
 * JSON becomes a WHERE clause, typed by the table's column schema, and sort pairs become an ORDER
 * BY. Both feed a paged SELECT and a COUNT on one connection.
 */
using System.Data;
using System.Dynamic;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using Serilog;

namespace Obdenix.HUB.Data.Repositories;

public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
{
    /// <summary>
    /// The tuple holds the page rows, the count of all rows matching the applied filters, and the
    /// rejected filter entries grouped by their JSON key. pageIndex is zero-based: pageIndex 2 with
    /// pageSize 25 skips 50 rows and returns rows 51 to 75.
    /// </summary>
    public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> GetHubFlowOutputListEntriesAsync(
        int userId, string? tableName, int pageIndex, int pageSize, 
        string? filterParams, List<Tuple<string, bool>>? sortingParams)
    {
        var _table = new { tableName = tableName };
        var _map = new Dictionary<string, List<object>>();

        var _hubFlowList = GetUserHubFlowOutputListsQuery(userId).AnyAsync(p => p.DbObjectName.ToLower() == _table.tableName.ToLower()).ConfigureAwait(false);
        if (await _hubFlowList)
        {
            await using var connection = new SqlConnection(_connectionString);
            string? FilterClause = null;
            string? SortClause = null;
            var whereClause = new StringBuilder();

            if (!string.IsNullOrEmpty(filterParams))
            {
                // The JSON is read as an object whose properties each hold a list of entries with
                // field, operator and value members.
                dynamic _transformedFilterParams = JsonConvert.DeserializeObject<ExpandoObject>(filterParams, new ExpandoObjectConverter())!;
                string determineWhereStatement = " WHERE ";

                var table = new DataTable();

                try
                {
                    await connection.OpenAsync().ConfigureAwait(false);

                    // WHERE 1 = 0 returns no rows, but the reader still carries the schema, so
                    // Load fills table with the column names and .NET types used below.
                    string validationQuery = $"SELECT * FROM flowlist.{DataTableHelper.QuoteIdentifier(_table.tableName)}  WHERE 1 = 0";
                    await using var validationCommand = new SqlCommand(validationQuery, connection);
                    await using var validationReader = await validationCommand.ExecuteReaderAsync().ConfigureAwait(false);
                    table.Load(validationReader);
                }
                finally
                {
                    // The connection is closed after the schema read and opened again before the
                    // paging queries.
                    await connection.CloseAsync().ConfigureAwait(false);
                }

                int _appliedFilterCount = 0;

                // Entries with a null value, or with a field that is not a column of the table,
                // are skipped without a log entry. Only entries where GetSqlCondition throws are
                // logged and collected in _map.
                foreach (dynamic item in _transformedFilterParams)
                {
                    if (item.Value.Count == 0)
                    {
                        continue;
                    }

                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        var _column = item.Value[i].field;
                        var _operator = item.Value[i].@operator;
                        var _filter = item.Value[i].value;

                        if (_filter == null)
                        {
                            continue;
                        }

                        var _dataColumn = table.Columns[_column];
                        if (_dataColumn == null)
                        {
                            continue;
                        }

                        try
                        {
                            var _resultItem = GridFilteringHelper.GetSqlCondition(_column, _operator, _filter, _dataColumn.DataType);
                            // The first applied condition gets WHERE, and the assignment after the
                            // catch switches later ones to AND, so skipped entries leave no stray
                            // keyword. Three entries where the second throws give "WHERE c1 AND
                            // c3".
                            whereClause.AppendLine(determineWhereStatement);
                            whereClause.AppendLine(_resultItem);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, $"Ignore invalid filter: <'{_table.tableName}-{_column}' {_operator} {_filter}>.");

                            if (_map.TryGetValue(item.Key, out List<object> value))
                            {
                                value.Add(item.Value[i]);
                            }
                            else
                            {
                                _map.Add(item.Key, new List<object> { item.Value[i] });
                            }

                            continue;
                        }

                        determineWhereStatement = " AND ";
                        _appliedFilterCount++;
                    }
                }

                // If no condition was appended, FilterClause stays empty, so neither the page
                // query nor the count gets a WHERE.
                FilterClause = _appliedFilterCount > 0 ? whereClause.ToString() : "";
            }

            // Item1 is the column name and Item2 true means ascending. Repeated columns are logged
            // and dropped, so the first occurrence's direction wins.
            if (sortingParams?.Any() ?? false)
            {
                SortClause = "ORDER BY";
                var addedSortingColumns = new List<string>();

                foreach (var param in sortingParams)
                {
                    if (addedSortingColumns.Contains(param.Item1))
                    {
                        Log.Warning($"When sorting the list {_table.tableName}, multiple references of the column {param.Item1} are ignored.");
                    }
                    else
                    {
                        string _direction = param.Item2 ? "ASC" : "DESC";
                        SortClause += $" {DataTableHelper.QuoteIdentifier(param.Item1)} {_direction},";
                        addedSortingColumns.Add(param.Item1);
                    }
                }
                //Correct, if the statement ends with 'ORDER BY <columnname>,' instead of '<columnname>, <nextcolumn>,'
                SortClause = SortClause.TrimEnd(',');
            }

            await connection.OpenAsync().ConfigureAwait(false);

            //Build query
            var _query = new StringBuilder();
            // pageIndex and pageSize are written into the batch as T-SQL variables, and
            // @PageLowerBound is the number of rows OFFSET skips.
            _query.AppendLine($"DECLARE @pageIndex int = {pageIndex}, @pageSize int = {pageSize}");
            _query.AppendLine($"DECLARE @PageLowerBound int");
            _query.AppendLine($"SET @PageLowerBound = @pageSize * @pageIndex");
            _query.AppendLine($"SELECT * FROM [flowlist].{DataTableHelper.QuoteIdentifier(_table.tableName)}");

            if (!string.IsNullOrEmpty(FilterClause))
            {
                _query.AppendLine(FilterClause);
            }

            if (!string.IsNullOrEmpty(SortClause))
            {
                _query.AppendLine(SortClause);
            }
            else
            {
                //Enforce query to be sortable, which is mandatory in case of using OFFSET - FETCH
                _query.AppendLine($"ORDER BY pb_id_");
            }

            _query.AppendLine($"OFFSET @PageLowerBound ROWS FETCH NEXT @pageSize ROWS ONLY;");

            string queryString = _query.ToString();

            //Create formerly built query
            await using var command_getRows = new SqlCommand(queryString, connection);
            await using var reader_getRows = await command_getRows.ExecuteReaderAsync().ConfigureAwait(false);

            var _resultTable = new DataTable();
            // Load reads every row of the page into _resultTable before the count command runs on
            // the same connection.
            _resultTable.Load(reader_getRows);

            //Get count with filter
            string queryCount = $"SELECT COUNT(1) FROM [flowlist].{DataTableHelper.QuoteIdentifier(_table.tableName)} {FilterClause}";
            await using var command_getRowsCount = new SqlCommand(queryCount, connection);
            var _filteredCount = await command_getRowsCount.ExecuteScalarAsync().ConfigureAwait(false);
            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(_resultTable, Convert.ToInt32(_filteredCount), _map);
        }

        // Reached only when the user has no list matching tableName; the message comes from a
        // resource key formatted with the name.
        throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", _table.tableName));
    }
}
