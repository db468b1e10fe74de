/*
 * Counts the rows of a user's variable-list table, either all rows, the rows matching a filter, or
 * the rows outside it. The user must first own a list with the given name, then a dedicated
 * connection is opened and BuildStrictFilterWhereClauseAsync turns filterParams into a clause. A
 * single scalar COUNT query runs on that connection.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Common.Helpers;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using Serilog;

namespace Obdenix.HUB.Data.Repositories;

public partial class SharedVariableListRepository : Repository<SharedVariableList>
{
	public async Task<int> CountEntriesByFilterAsync(string tableName, int userId, string? filterParams, bool invert)
    {
        // Names are lowercased on both sides, so "Sales" matches "sales".
        if (!await GetUserSharedVariableListsQuery(userId).AnyAsync(p => p.Name.ToLower() == tableName.ToLower()))
        {
            throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
        }

        await using var conn = new SqlConnection(_connectionString);
        await conn.OpenAsync();

        var quotedTableName = $"[variablelist].{DataTableHelper.QuoteIdentifier(tableName)}";

        var filterClause = await BuildStrictFilterWhereClauseAsync(conn, quotedTableName, filterParams);
        if (string.IsNullOrEmpty(filterClause))
        {
            // With no filter, everything matches, so the inverted set is empty and 0 is returned
            // without querying.
            if (invert)
            {
                return 0;
            }

            var dummyRowSelectStatement = $"SELECT COUNT(1) FROM {quotedTableName}";
            await using var cmd = new SqlCommand(dummyRowSelectStatement, conn);
            cmd.CommandTimeout = ImportCommandTimeoutSeconds;
            return Convert.ToInt32(await cmd.ExecuteScalarAsync());
        }

        // Inversion subtracts the filtered IDs: 100 rows with 30 matching gives 70.
        var whereClause = invert
            ? $"SELECT COUNT(1) FROM {quotedTableName} WHERE ID NOT IN (SELECT ID FROM {quotedTableName} {filterClause})"
            : $"SELECT COUNT(1) FROM {quotedTableName} {filterClause}";

        await using (var cmd = new SqlCommand(whereClause, conn))
        {
            cmd.CommandTimeout = ImportCommandTimeoutSeconds;
            return Convert.ToInt32(await cmd.ExecuteScalarAsync());
        }
    }
}
