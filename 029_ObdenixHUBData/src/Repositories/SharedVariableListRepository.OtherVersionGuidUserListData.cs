/*
 * Serves one page of rows from a shared variable list table under the variablelist schema, after
 * confirming that the user has a list with that name. Grid filters arrive as JSON and become a
 * WHERE clause only for columns that exist in the table. Those columns are found by reading the
 * table's schema through a query that returns no rows. Filters that fail to convert are collected
 * and returned to the caller. Sort requests become an ORDER BY with repeated columns dropped, and
 * the same filter drives both the paged SELECT and the COUNT that reports the total matching rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Converters;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using Serilog;

namespace Obdenix.HUB.Data.Repositories
{
    /// <summary>
    /// Repository to handle variable list data.
    /// </summary>
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// Retrieves data from a shared variable list.
        /// </summary>
        /// <param name="tableName">The name of the shared variable list table.</param>
        /// <param name="filterParams">JSON string with parameters to filter.</param>
        /// <param name="sortingParams">A List of Tuples including the column name to sort and a boolean value if it is asc.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="pageSize">The desired page size of the rows.</param>
        /// <param name="pageIndex">The index of the page to be returned. Starts with 0.</param>
        /// <returns>Tuple of DataTable, number of rows of data matching given filter and the filters that could not be applied.</returns>
        public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> GetSharedVariableListDataAsync(string tableName, string filterParams, List<Tuple<string, bool>> sortingParams, Guid userId, int pageSize, int pageIndex)
        {
            // Keyed by filter group key, this holds the filter entries whose SQL conversion threw,
            // so the caller learns which filters were not applied.
            Dictionary<string, List<object>> colUnitMapping = new();

            // The name check ignores case; if none of the user's lists match, no table is queried
            // and the exception at the end is thrown.
            if (await GetUserSharedVariableListsQuery(userId)
                .AnyAsync(p => p.Name.ToLower() == tableName.ToLower()))
            {
                await using var con = new SqlConnection(_connectionString);

                string filter = null;
                string orderBy = null;

                StringBuilder filterSb = new();

                #region Build where clause
                if (!string.IsNullOrEmpty(filterParams))
                {
                    // The JSON is read as a dynamic object whose properties are groups, each an
                    // array of entries with field, operator and value members.
                    dynamic filterCollection = JsonConvert.DeserializeObject<ExpandoObject>(filterParams, converters: new ExpandoObjectConverter());
                    // The first applied condition is prefixed with WHERE; after any success this
                    // switches to AND, so all groups and entries are combined conjunctively.
                    string logicalOperator = " WHERE ";
                    DataTable metaDataTable = new();
                    int appliedConditionCount = 0;
                        
                    try
                    {
                        await con.OpenAsync().ConfigureAwait(false);

                        // WHERE 1 = 0 returns no rows but still yields the column names and types,
                        // which the loop uses to validate fields and to choose conversion rules.
                        var metaDataQuery = $"SELECT * FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)}  WHERE 1 = 0";
                        await using var metaDataCmd = new SqlCommand(metaDataQuery, con);
                        await using (var metaDataReader = await metaDataCmd.ExecuteReaderAsync().ConfigureAwait(false))
                        {
                            metaDataTable.Load(metaDataReader);
                        }
                    }
                    finally
                    {
                        // Closing here lets the same connection be opened again for the data query
                        // below.
                        await con.CloseAsync().ConfigureAwait(false);
                    }

                    foreach (var item in filterCollection)
                    {
                        if (item.Value.Count == 0)
                        {
                            continue;
                        }

                        for (int i = 0; i < item.Value.Count; i++)
                        {
                            var field = item.Value[i].field;
                            var op = item.Value[i].@operator;
                            var value = item.Value[i].value;

                            // Entries without a value, or naming a column the table lacks, are
                            // skipped without being reported in the returned mapping.
                            if (value == null)
                            {
                                continue;
                            }

                            var columnInfo = metaDataTable.Columns[field];
                            if (columnInfo == null)
                            {
                                continue;
                            }

                            try
                            {
                                // Conversion depends on the column's data type; an exception marks
                                // only this filter as invalid instead of failing the whole
                                // request.
                                var sqlCondition =
                                    GridFilteringHelper.GetSqlCondition(field, op, value, columnInfo.DataType);

                                filterSb.AppendLine(logicalOperator);
                                filterSb.AppendLine(sqlCondition);
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, $"Ignore invalid filter: <'{tableName}-{field}' {op} {value}>.");

                                // The first failure for a key creates its list holding the failing
                                // entry; later failures for the same key append item.Value to that
                                // existing list.
                                if (colUnitMapping.TryGetValue(item.Key, out List<object> unitList))
                                {
                                    unitList.Add(item.Value);
                                }
                                else
                                {
                                    colUnitMapping.Add(item.Key, new List<object> { item.Value[i] });
                                }

                                continue;
                            }

                            // This is reached only on success, so if the first filter fails, the
                            // next successful condition still starts with WHERE.
                            logicalOperator = " AND ";
                            appliedConditionCount++;
                        }
                    }

                    // Example: three entries with one throwing give a count of 2 and a
                    // two-condition clause; if none succeed, filter is empty and both queries run
                    // unfiltered.
                    filter = appliedConditionCount > 0 ? filterSb.ToString() : "";
                }
                #endregion

                #region Sorting
                if (sortingParams?.Any() ?? false)
                {
                    orderBy = "ORDER BY";
                    List<string> keyValues = [];
                    foreach (var sortParam in sortingParams)
                    {
                        // Only the first occurrence of a column decides its direction; for
                        // example, Name ascending followed by Name descending yields a single
                        // ascending Name term.
                        if (keyValues.Contains(sortParam.Item1))
                        {
                            Log.Warning($"When sorting the list {tableName}, multiple references of the column {sortParam.Item1} are ignored.");
                                
                        }
                        else
                        {
                            var sortOrder = sortParam.Item2 ? "ASC" : "DESC";
                            orderBy += $" {DataTableHelper.QuoteIdentifier(sortParam.Item1)} {sortOrder},";
                            keyValues.Add(sortParam.Item1);
                        }
                            
                    }

                    // Removes the comma left after the last sort term.
                    orderBy = orderBy.TrimEnd(',');
                }
                #endregion

                #region Data
                DataTable data;

                // create paging sql statement. See https://learn.microsoft.com/en-us/sql/t-sql/queries/select-order-by-clause-transact-sql?view=sql-server-ver16 for more details
                await con.OpenAsync();
                StringBuilder sqlCommandTextSb = new();
                // Page bounds are computed in SQL: pageIndex 2 with pageSize 25 gives
                // @PageLowerBound 50, so rows 51 to 75 of the ordered result are returned.
                sqlCommandTextSb.AppendLine($"DECLARE @pageIndex int = {pageIndex}, @pageSize int = {pageSize}");
                sqlCommandTextSb.AppendLine("DECLARE @PageLowerBound int");
                sqlCommandTextSb.AppendLine("SET @PageLowerBound = @pageSize * @pageIndex");
                sqlCommandTextSb.AppendLine($"SELECT * FROM [variablelist].{DataTableHelper.QuoteIdentifier(tableName)}");
                if (!string.IsNullOrEmpty(filter))
                {
                    sqlCommandTextSb.AppendLine(filter);
                }
                if (!string.IsNullOrEmpty(orderBy))
                {
                    sqlCommandTextSb.AppendLine(orderBy);
                }
                else
                {
                    // OFFSET and FETCH need an ORDER BY, so id is the default sort key when no
                    // sorting is requested.
                    sqlCommandTextSb.AppendLine("ORDER BY id");
                }
                sqlCommandTextSb.AppendLine("OFFSET @PageLowerBound ROWS FETCH NEXT @pageSize ROWS ONLY;");

                var query = sqlCommandTextSb.ToString();
                await using var usrDataCmd = new SqlCommand(query, con);

                await using var usrDataReader = await usrDataCmd.ExecuteReaderAsync();
                data = new DataTable();
                data.Load(usrDataReader);

                // The count reuses the same filter but has no paging or ordering, so it gives the
                // total number of matching rows across all pages.
                query = $"SELECT COUNT(1) FROM [variablelist].{DataTableHelper.QuoteIdentifier(tableName)} {filter}";
                await using var countCmd = new SqlCommand(query, con);
                var rowCount = await countCmd.ExecuteScalarAsync();
                #endregion

                // ExecuteScalarAsync returns an object, so the count is converted to int before
                // being returned with the page and the unapplied filters.
                return new Tuple<DataTable, int, Dictionary<string, List<object>>>(data, Convert.ToInt32(rowCount), colUnitMapping);
            }

            // The message comes from a resource with the requested table name inserted.
            throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
        }
    }
}
