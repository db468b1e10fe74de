using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace Obdenix.HUB.Data.Common.Helpers;

/// <summary>
/// Sizes the string columns of HUB list tables down to the smallest capacity tier
/// (<see cref="DataTableHelper.CapacityTierFor"/>) that still holds their longest stored value, the
/// counterpart of <see cref="ListColumnGrowthHelper"/>'s growing on write. A column is never cut
/// below its data; one that an index or another object pins keeps its length.
/// </summary>
public static class ListColumnShrinkHelper
{
    public sealed class ShrinkSummary
    {
        public int TablesProcessed { get; set; }

        public int TablesFailed { get; set; }

        public int ColumnsShrunk { get; set; }
    }

    /// <summary>Every table of the given schemas, with an optional pause after each table.</summary>
    public static async Task<ShrinkSummary> ShrinkAllListColumnsAsync(string connectionString, IEnumerable<string> schemas, TimeSpan pauseBetweenTables)
    {
        var summary = new ShrinkSummary();
        foreach (var schema in schemas)
        {
            var tables = new List<string>();
            await using (var conn = new SqlConnection(connectionString))
            {
                await conn.OpenAsync().ConfigureAwait(false);
                await using var cmd = new SqlCommand("SELECT t.name FROM sys.tables t WHERE SCHEMA_NAME(t.schema_id) = @schema", conn);
                cmd.Parameters.AddWithValue("@schema", schema);
                await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                while (await reader.ReadAsync().ConfigureAwait(false))
                {
                    tables.Add(reader.GetString(0));
                }
            }

            await ShrinkTablesAsync(connectionString, schema, tables, pauseBetweenTables, summary).ConfigureAwait(false);
        }

        return summary;
    }

    /// <summary>The output list tables of the flows of one flow project (its application ID).</summary>
    public static async Task<ShrinkSummary> ShrinkFlowListColumnsForProjectAsync(DbContext context, string applicationId)
    {
        var connectionString = context.Database.GetConnectionString();
        var tables = new List<string>();
        await using (var conn = new SqlConnection(connectionString))
        {
            await conn.OpenAsync().ConfigureAwait(false);
            await using var cmd = new SqlCommand(@"
SELECT DISTINCT l.DbObjectName
FROM dbo.HubFlowOutputLists l
JOIN dbo.HubFlows f ON f.HubFlowID = l.HubFlowID
JOIN dbo.HubFlowProjects p ON p.HubFlowProjectID = f.HubFlowProjectID
WHERE p.ApplicationID = @applicationId AND l.DbObjectName IS NOT NULL", conn);
            cmd.Parameters.AddWithValue("@applicationId", applicationId);
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
            while (await reader.ReadAsync().ConfigureAwait(false))
            {
                tables.Add(reader.GetString(0));
            }
        }

        return await ShrinkTablesAsync(connectionString, "flowlist", tables).ConfigureAwait(false);
    }

    public static async Task<ShrinkSummary> ShrinkTablesAsync(string connectionString, string schema, IEnumerable<string> tableNames)
    {
        var summary = new ShrinkSummary();
        await ShrinkTablesAsync(connectionString, schema, tableNames, TimeSpan.Zero, summary).ConfigureAwait(false);
        return summary;
    }

    private static async Task ShrinkTablesAsync(string connectionString, string schema, IEnumerable<string> tableNames, TimeSpan pause, ShrinkSummary summary)
    {
        foreach (var table in tableNames)
        {
            try
            {
                summary.ColumnsShrunk += await ShrinkTableAsync(connectionString, schema, table).ConfigureAwait(false);
                summary.TablesProcessed++;
            }
            catch (Exception ex)
            {
                summary.TablesFailed++;
                Log.Warning(ex, "The string columns of list table [{Schema}].[{Table}] could not be sized down.", schema, table);
            }

            if (pause > TimeSpan.Zero)
            {
                await Task.Delay(pause).ConfigureAwait(false);
            }
        }
    }

    /// <returns>How many columns were sized down.</returns>
    private static async Task<int> ShrinkTableAsync(string connectionString, string schema, string table)
    {
        var declared = (await ListColumnGrowthHelper.GetStringColumnLengthsAsync(connectionString, schema, table).ConfigureAwait(false)).ToList();
        if (declared.Count == 0)
        {
            return 0;
        }

        // The longest stored value of each column, in characters; DATALENGTH keeps trailing spaces.
        var longest = new int[declared.Count];
        await using (var conn = new SqlConnection(connectionString))
        {
            await conn.OpenAsync().ConfigureAwait(false);
            var selects = declared.Select(column => $"ISNULL(MAX(DATALENGTH({DataTableHelper.QuoteIdentifier(column.Key)})), 0) / 2");
            var sql = $"SELECT {string.Join(", ", selects)} FROM {DataTableHelper.QuoteIdentifier(schema)}.{DataTableHelper.QuoteIdentifier(table)}";
            await using var cmd = new SqlCommand(sql, conn) { CommandTimeout = 0 };
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
            await reader.ReadAsync().ConfigureAwait(false);
            for (var i = 0; i < declared.Count; i++)
            {
                longest[i] = Convert.ToInt32(reader.GetValue(i));
            }
        }

        var shrunk = 0;
        for (var i = 0; i < declared.Count; i++)
        {
            var (column, currentLength) = declared[i];
            var target = DataTableHelper.CapacityTierFor(longest[i]);
            if (DataTableHelper.DeclaredLengthRank(target) >= DataTableHelper.DeclaredLengthRank(currentLength))
            {
                continue;
            }

            try
            {
                await ListColumnGrowthHelper.SetStringColumnLengthAsync(connectionString, schema, table, column, target).ConfigureAwait(false);
                shrunk++;
            }
            catch (ColumnGrowthBlockedByIndexException)
            {
                // Logged by the growth helper; the column keeps its length.
            }
        }

        return shrunk;
    }
}
