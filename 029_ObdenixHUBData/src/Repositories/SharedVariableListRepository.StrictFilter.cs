/*
 * Turns a JSON strict-filter payload into a SQL WHERE clause for a table expression. It first
 * reads the table's column schema from the open connection. Then it checks every condition in the
 * payload against that schema and lets GridFilteringHelper render each one as SQL. All conditions
 * are joined with AND, and any invalid condition, or a payload with no conditions at all, stops
 * the build with an exception.
 */
using System;
using System.Data;
using System.Dynamic;
using System.Text;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Data.Common.Helpers;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<Obdenix.HUB.Data.Models.SharedVariableList>
    {
        /// <summary>
        /// Returns null only for blank input; otherwise it returns a clause that begins with "
        /// WHERE " or it throws. The caller supplies an open connection, because this method runs a
        /// query on it.
        /// </summary>
        private async System.Threading.Tasks.Task<string> BuildStrictFilterWhereClauseAsync(SqlConnection conn, string tableExpression, string filterParams)
        {
            if (string.IsNullOrWhiteSpace(filterParams))
            {
                return null;
            }
            // Each top-level property is expected to hold a list of objects with field, operator
            // and value members, which the dynamic access below reads by those names.
            dynamic filterObj = JsonConvert.DeserializeObject<ExpandoObject>(filterParams, new ExpandoObjectConverter());
            DataTable dtForColumnTypes = new DataTable();
            // "WHERE 1 = 0" returns no rows, so the DataTable gets the column names and .NET types
            // without loading any data.
            await using (SqlCommand cmd = new SqlCommand("SELECT * FROM " + tableExpression + " WHERE 1 = 0", conn))
            {
                await using (SqlDataReader reader = await cmd.ExecuteReaderAsync())
                {
                    dtForColumnTypes.Load(reader);
                }
            }
            System.Text.StringBuilder filterWhereClause = new System.Text.StringBuilder();
            string filterWherePrefix = " WHERE ";
            int appliedFilters = 0;
            foreach (var filter in filterObj)
            {
                // An empty list adds no condition. If every list is empty, the appliedFilters
                // check below throws.
                if (filter.Value.Count != 0)
                {
                    for (int i = 0; i < filter.Value.Count; i++)
                    {
                        // Step 1: Extract filter column name, operator, and value
                        var strictFilterColumn = filter.Value[i].field;
                        var strictFilterOperator = filter.Value[i].@operator;
                        var strictFilterValue = filter.Value[i].value;

                        // Step 2: Ensure the filter has a value
                        if (strictFilterValue == null)
                        {
                            throw new System.Exception($"The filter on column '{strictFilterColumn}' has no value and cannot be applied.");
                        }

                        // Step 3: Check if the filter column exists in the schema
                        DataColumn matchingColumn = dtForColumnTypes.Columns[strictFilterColumn];
                        // A column name that is not in the loaded schema yields null here, and the
                        // filter is rejected instead of reaching the SQL.
                        if (matchingColumn == null)
                        {
                            throw new System.Exception($"The filter column '{strictFilterColumn}' does not exist in the list.");
                        }

                        // Step 4: Verify the column's data type for filtering support
                        if (matchingColumn.DataType != typeof(string) &&
                            matchingColumn.DataType != typeof(bool) &&
                            !TypeExtensions.IsNumericType(matchingColumn.DataType))
                        {
                            throw new System.Exception($"The filter column '{strictFilterColumn}' has an unsupported data type for filtering.");
                        }

                        // Step 5: Build SQL condition for the filter
                        string sqlCondition;
                        try
                        {
                            // The column's .NET type is passed so the helper can render the value
                            // in a form that suits a string, a bool or a numeric column.
                            sqlCondition = GridFilteringHelper.GetSqlCondition(
                                strictFilterColumn,
                                strictFilterOperator,
                                strictFilterValue,
                                matchingColumn.DataType
                            );
                        }
                        catch (Exception ex)
                        {
                            // Any failure in the helper is rethrown as one uniform message, and
                            // the original is kept as the inner exception.
                            throw new System.Exception($"The filter <'{strictFilterColumn}' {strictFilterOperator} {strictFilterValue}> is invalid and cannot be applied.", ex);
                        }

                        // Step 6: Validate that the condition was successfully built
                        if (string.IsNullOrEmpty(sqlCondition))
                        {
                            throw new System.Exception($"The filter <'{strictFilterColumn}' {strictFilterOperator} {strictFilterValue}> is invalid and cannot be applied.");
                        }

                        // Step 7: Add the condition to the WHERE clause
                        filterWhereClause.AppendLine(filterWherePrefix);
                        filterWhereClause.AppendLine(sqlCondition);
                        // After the first condition, the prefix changes, so every later condition
                        // is joined with AND.
                        filterWherePrefix = " AND ";
                        appliedFilters++;
                    }
                }
            }

            if (appliedFilters == 0)
            {
                // A payload with only empty lists reaches this point, and the request is rejected
                // rather than returning a clause that filters nothing.
                throw new System.Exception("The filter does not contain any applicable conditions.");
            }

            return filterWhereClause.ToString();
        }
    }
}
