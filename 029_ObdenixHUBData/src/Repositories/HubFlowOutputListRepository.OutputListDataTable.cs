/*
 * Returns the rows of a flow output list as a DataTable. It first resolves the list through the
 * caller's user group, either by id or by case-insensitive name, and records whether the group can
 * reach it and what its database object is called. It then builds the query one of three ways.
 * With no filter model it reads the whole table. With a SQL script it validates and runs that
 * script. Otherwise it builds a parameterized SELECT from the filter conditions, columns, sort and
 * paging.
 */
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Common.Resources;

namespace Obdenix.HUB.Data.Repositories;

public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
{
    /// <summary>
    /// Asynchronously returns the specified output list as a <see cref="DataTable"/>,
    /// optionally applying a filter, sorting and pagination parameters.
    /// </summary>
    /// <param name="isAscendingOrder">If true, list rows are ordered ascending; otherwise descending.</param>
    /// <param name="userGroupKey">The key of the user group owning the flow that contains the output list.</param>
    /// <param name="hubFlowOutputListId">The id of the output list to fetch (used when <paramref name="name"/> is not provided).</param>
    /// <param name="maxRows">Maximum number of rows to return. If null, all rows are returned.</param>
    /// <param name="skipRows">Number of rows to skip. If set, paging is done with OFFSET/FETCH instead of TOP.</param>
    /// <param name="name">Alternative lookup by name (case-insensitive). If provided, lookup is performed by name.</param>
    /// <param name="filterOptionModel">Optional filter/sort/pagination model. If null, the rows of the output list are returned ordered by the internal id.</param>
    /// <returns>A <see cref="DataTable"/> with the selected rows (or an empty DataTable if no rows match).</returns>
    /// <exception cref="Exception">Thrown when the output list cannot be found or when filter validation fails.</exception>
    public async Task<DataTable> GetOutputListDataTableAsync(bool isAscendingOrder,
                                                             string userGroupKey,
                                                             int? hubFlowOutputListId,
                                                             int? maxRows,
                                                             int? skipRows,
                                                             string name,
                                                             FilterOptionModel? filterOptionModel)
    {
        // Determine whether user has access to the output list by id or by name
        var hasUserAccessToOutputList = false;
        // Only the two access branches below assign this, so a non-empty value means the list was
        // found among the group's lists.
        string? dbObjectname = "";

        // The id lookup is used only when no name is given and the id is present and non-negative;
        // every other combination falls through to the name lookup.
        if (string.IsNullOrEmpty(name) && hubFlowOutputListId is { } listId && listId >= 0)
        {
            // Eager-loads the group's projects, flows and output lists so that the membership test
            // below runs in memory.
            var group = await Context.UserGroups
                .Where(p => p.Key.ToLower() == userGroupKey.ToLower())
                .Include(p => p.UserGroupHubFlowProjects)
                .ThenInclude(p => p.HubFlowProject)
                .ThenInclude(p => p.HubFlows)
                .ThenInclude(f => f.HubFlowOutputLists)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            // The == true comparisons turn a null group, null project or null Any result into
            // false, so a missing link denies access instead of throwing.
            if (group?.UserGroupHubFlowProjects.Any(p => p.HubFlowProject?.HubFlows.Any(f => f.HubFlowOutputLists.Any(l => l.HubFlowOutputListId == listId)) == true) == true)
            {
                // A second query loads the list row itself to read its DbObjectName, since the id
                // was only proven to belong to the group.
                var hubFlowOutputList = await Context.HubFlowOutputLists
                                                     .Where(l => l.HubFlowOutputListId == listId)
                                                     .FirstOrDefaultAsync()
                                                     .ConfigureAwait(false);
                dbObjectname = hubFlowOutputList?.DbObjectName;
                hasUserAccessToOutputList = true;
            }
        }
        else
        {
            // When neither a name nor a usable id is supplied, nothing is resolved and access
            // stays false.
            if (!string.IsNullOrEmpty(name))
            {

                var group = await Context.UserGroups
                    .Where(p => p.Key.ToLower() == userGroupKey.ToLower())
                    .Include(p => p.UserGroupHubFlowProjects)
                    .ThenInclude(p => p.HubFlowProject)
                    .ThenInclude(p => p.HubFlows)
                    .ThenInclude(f => f.HubFlowOutputLists)
                    .FirstOrDefaultAsync()
                    .ConfigureAwait(false);

                // Search across user's available output lists case-insensitively
                var match = group?.UserGroupHubFlowProjects
                                   .SelectMany(p => p.HubFlowProject?.HubFlows ?? Enumerable.Empty<HubFlow>())
                                   .SelectMany(f => f.HubFlowOutputLists ?? Enumerable.Empty<HubFlowOutputList>())
                                   .FirstOrDefault(hfol => hfol.DataName.Equals(name, StringComparison.InvariantCultureIgnoreCase));

                // If several flows hold lists with the same DataName, the first one in enumeration
                // order wins.
                if (match is not null)
                {
                    hasUserAccessToOutputList = true;
                    dbObjectname = match.DbObjectName;
                }
            }
        }

        // This stays false in this method, so the plain query below never gets the WHERE 1 = 0
        // clause.
        var onlySchema = false;

        // If no filter options were provided, all rows of the output list are returned.
        // Throw if not accessible.
        if (filterOptionModel is null)
        {

            // Only the unfiltered path checks the access flag directly; the later paths rely on
            // script validation or on dbObjectname having been set.
            if (!hasUserAccessToOutputList)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", dbObjectname));
            }

            using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            // Paging here uses only TOP; skipRows is ignored. For example, maxRows 50 with
            // descending order gives SELECT TOP 50 * FROM flowlist.<quoted name> ORDER BY
            // <internal id column> Desc.
            string query = $"SELECT {(maxRows is not null ? $"TOP {maxRows}" : "")} * FROM flowlist.{DataTableHelper.QuoteIdentifier(dbObjectname)} {(onlySchema ? " WHERE 1 = 0" : "")} ORDER BY {InternalIdColName} {(isAscendingOrder ? "" : "Desc")}";

            using var cmd = new SqlCommand(query, conn);
            using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            DataTable? dt = new DataTable();
            // Load reads the whole result set, including the column schema, into the new table.
            dt.Load(reader);

            return dt;
        }

        /*
         * Check filter for the output list if filter option model is given
         */
        if (!string.IsNullOrEmpty(filterOptionModel.SqlScript))
        {
            // The group is loaded again here because the script path may reference any of the
            // group's output lists, not just the one resolved above.
            var group = await Context.UserGroups
                .Where(p => p.Key.ToLower() == userGroupKey.ToLower())
                .Include(p => p.UserGroupHubFlowProjects)
                .ThenInclude(p => p.HubFlowProject)
                .ThenInclude(p => p.HubFlows)
                .ThenInclude(f => f.HubFlowOutputLists)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            // Flattens every output list of every flow of every project into
            // (OutputListDbObjectName, DataName) pairs, which are the tables the script may use.
            List<(string DbObject, string DataName)> availableOutputTables =
                group.UserGroupHubFlowProjects
                    .Aggregate(new List<HubFlowOutputList>(),
                              (acc, p) => acc.Concat(
                                  p.HubFlowProject.HubFlows
                                      .Aggregate(new List<HubFlowOutputList>(),
                                                (a, f) => a.Concat(f.HubFlowOutputLists).ToList())).ToList())
                    .Select(p => (p.OutputListDbObjectName, p.DataName)).ToList();

            // The helper checks the user's script against the allowed tables and returns a
            // formatted version of it along with any errors.
            var analyzedFormattedSqlScript = TSqlHelper
                                             .ValidateHubFlowOutputListFilterSqlScript(filterOptionModel.SqlScript,
                                                                                       availableOutputTables,
                                                                                       null);
            // A null Errors list makes this comparison false, so the script still runs.
            if (analyzedFormattedSqlScript.Errors?.Count > 0)
            {
                // All validation messages are joined, one per line, into a single exception.
                throw new Exception(string.Join(System.Environment.NewLine, analyzedFormattedSqlScript.Errors));
            }

            // The formatted script returned by the validator is executed, not the raw SqlScript.
            var query = analyzedFormattedSqlScript.FormattedSqlScript;

            using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            using var cmd = new SqlCommand(query, conn);
            using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            var tb = new DataTable();
            tb.Load(reader);
            return tb;
        }
        /*
         * Filter model without SQL script: build the query from the filter conditions
         */
        else if (!string.IsNullOrEmpty(dbObjectname))
        {
            // This table receives only column metadata; its column types drive how each filter
            // value is turned into SQL below.
            var dataTable = new DataTable();

            using var connSchema = new SqlConnection(_connectionString);
            await connSchema.OpenAsync().ConfigureAwait(false);

            // WHERE 1 = 0 returns no rows but still yields the full column schema.
            string schemaQuery = $"SELECT * FROM flowlist.{DataTableHelper.QuoteIdentifier(dbObjectname)}  WHERE 1 = 0";

            using var cmdSchema = new SqlCommand(schemaQuery, connSchema);
            using var readerSchema = await cmdSchema.ExecuteReaderAsync().ConfigureAwait(false);

            dataTable.Load(readerSchema);

            var whereClause = new StringBuilder();
            var parameters = new List<SqlParameter>();

            var conditionModel = filterOptionModel.VariableListFilterConditionModel;
            if (conditionModel is not null)
            {
                // WHERE is written only when at least one AND or OR block has items.
                if (conditionModel?.AndBlockConditionItems?.Count > 0 || conditionModel?.OrBlockItems?.Count > 0)
                {
                    whereClause.AppendLine("WHERE");
                }

                if (conditionModel?.AndBlockConditionItems?.Count > 0)
                {
                    // The separator is empty for the first condition and " AND " afterwards, so
                    // the joiner never leads the block.
                    var andSeparator = "";
                    whereClause.AppendLine(" (");
                    foreach (var condition in conditionModel.AndBlockConditionItems)
                    {
                        // Each condition is the quoted column followed by the operator text from
                        // GetSqlOperator, which receives the column's type, the right value and
                        // the shared parameters list. If LeftValue is not a column of the list,
                        // the indexer returns null and reading DataType throws.
                        whereClause.AppendLine($"{andSeparator} {DataTableHelper.QuoteIdentifier(condition.LeftValue)} {DataTableHelper.GetSqlOperator(condition.Operator, dataTable.Columns[condition.LeftValue].DataType, condition.RightValue, parameters)}");
                        andSeparator = " AND ";
                    }
                    whereClause.AppendLine(") ");
                }

                if (conditionModel?.OrBlockItems?.Count > 0)
                {
                    // The OR group is joined to the AND group with OR. For example, AND items [A,
                    // B] with OR blocks [[C], [D, E]] produce WHERE ( A AND B ) OR ( ( C ) OR ( D
                    // AND E ) ).
                    if (conditionModel?.AndBlockConditionItems?.Count > 0)
                    {
                        whereClause.AppendLine(" OR ");
                    }

                    var orSeparator = "";
                    whereClause.AppendLine(" (");
                    foreach (var orBlock in conditionModel.OrBlockItems)
                    {
                        var andSeparator = "";
                        // Each OR block is itself an AND group. On the first pass this appends an
                        // empty line; after that it appends " OR ".
                        whereClause.AppendLine(orSeparator);
                        whereClause.AppendLine(" (");
                        foreach (var condition in orBlock.AndBlockConditionItems)
                        {
                            whereClause.AppendLine($"{andSeparator} {DataTableHelper.QuoteIdentifier(condition.LeftValue)} {DataTableHelper.GetSqlOperator(condition.Operator, dataTable.Columns[condition.LeftValue].DataType, condition.RightValue, parameters)}");
                            andSeparator = " AND ";
                        }
                        whereClause.AppendLine(") ");
                        orSeparator = " OR ";
                    }
                    whereClause.AppendLine(") ");
                }
            }

            // Requested column names are quoted, and a null result from the quoting helper becomes
            // an empty string; the Columns list itself must not be null.
            var columns = filterOptionModel.Columns.Select(c => DataTableHelper.QuoteIdentifier(c) ?? "").ToList();
            // With no requested columns, every column from the schema read is selected.
            if (columns.Count == 0)
            {
                columns.AddRange(dataTable.Columns.Cast<DataColumn>().Select(x => DataTableHelper.QuoteIdentifier(x.ColumnName) ?? "").ToArray());
            }

            var columnList = string.Join(", ", columns);
            // Sorting falls back to the internal id column, so ORDER BY is always present, which
            // OFFSET/FETCH requires.
            var sortColumn = string.IsNullOrEmpty(filterOptionModel.SortColumn) ? InternalIdColName : filterOptionModel.SortColumn;
            var orderBy = $" ORDER BY {DataTableHelper.QuoteIdentifier(sortColumn)} {(isAscendingOrder ? "" : "Desc")}";

            var queryBuilder = new StringBuilder();
            // TOP is used only when no skip is given; with a skip, the limit moves to FETCH NEXT
            // below.
            queryBuilder.AppendLine($"SELECT {(maxRows is not null && skipRows is null ? $"TOP {maxRows}" : "")} ");
            queryBuilder.AppendLine(columnList);
            // NOLOCK reads without taking shared locks, so rows from uncommitted transactions may
            // appear.
            queryBuilder.AppendLine($"FROM flowlist.{DataTableHelper.QuoteIdentifier(dbObjectname)} WITH (NOLOCK) ");
            queryBuilder.AppendLine(whereClause.ToString());
            queryBuilder.AppendLine(orderBy);
            // For example, skipRows 40 with maxRows 20 produces OFFSET 40 ROWS FETCH NEXT 20 ROWS
            // ONLY, which is rows 41 to 60. A skip without maxRows returns every row after the
            // skipped ones.
            if (skipRows is not null)
            {
                queryBuilder.AppendLine($"OFFSET {skipRows.Value} ROWS");
                if (maxRows is not null)
                {
                    queryBuilder.AppendLine($"FETCH NEXT {maxRows.Value} ROWS ONLY");
                }
            }

            string query = queryBuilder.ToString();

            // The command reuses the connection opened for the schema read and gets the parameters
            // collected while the WHERE clause was built.
            using var cmd = new SqlCommand(query, connSchema);
            cmd.Parameters.AddRange(parameters.ToArray());
            using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            DataTable? dt = new DataTable();
            dt.Load(reader);

            return dt;
        }
        else
        {
            // Reached when a filter model without a script is given but no output list was
            // resolved for the group.
            throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", dbObjectname));
        }
    }
}
