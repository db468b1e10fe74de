using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Serilog;

namespace Obdenix.HUB.Data.Common.Helpers;

/// <summary>
/// Keeps the string columns of a dynamically created HUB list able to hold the values that are being
/// written, without truncating data.
///
/// Before a write, columns that are too short for the values being sent are WIDENED (ALTER COLUMN to
/// a larger NVARCHAR length or NVARCHAR(MAX)). Columns are never narrowed by a write. When a widen to
/// NVARCHAR(MAX) is needed, the column's default constraint is dropped and recreated around the ALTER
/// in the same transaction.
///
/// SQL Server allows a column referenced by an index to be widened only up to the index limits
/// (850 nchar for a key column, 4000 nchar for an included column) and never narrowed. Such blocks,
/// and blocks by other database objects (CHECK constraints, computed columns, schema-bound objects),
/// are reported as <see cref="ColumnGrowthBlockedByIndexException"/>.
/// </summary>
public static class ListColumnGrowthHelper
{
    /// <summary>
    /// The cache key is case-sensitive concatenation, so the same table spelled in different case
    /// gets separate cache entries.
    /// </summary>
    private static string CacheKey(string schema, string physicalTable)
        => schema + "." + physicalTable;

    public static void InvalidateCache(string schema, string physicalTable)
        => ListColumnCapacityCache.Invalidate(CacheKey(schema, physicalTable));

    public static Task EnsureStringColumnCapacityAsync(
        string connectionString,
        string schema,
        string physicalTable,
        IReadOnlyCollection<(string Column, int Chars)> stringValues)
        => EnsureStringColumnCapacityAsync(connectionString, schema, physicalTable, stringValues, null);

    /// <param name="blockedByIndex">
    /// Optional. When supplied, a column whose widen is blocked is added to this collection instead of
    /// the exception being thrown, and the block is logged as a WARNING rather than an ERROR.
    /// </param>
    public static async Task EnsureStringColumnCapacityAsync(
        string connectionString,
        string schema,
        string physicalTable,
        IReadOnlyCollection<(string Column, int Chars)> stringValues,
        ICollection<string> blockedByIndex)
    {
        // Nothing to check when there are no string values; the method returns without opening a
        // connection.
        if (stringValues == null || stringValues.Count == 0)
            return;

        var cacheKey = CacheKey(schema, physicalTable);

        var cached = ListColumnCapacityCache.Get(cacheKey);
        // Fast path with no connection: if the cached lengths already fit every value, nothing is
        // opened. A stale cache that is too generous is caught later by the truncation retry.
        if (cached != null && DataTableHelper.ComputeWidenActions(cached, stringValues).Count == 0)
            return;

        await using var conn = new SqlConnection(connectionString);
        await conn.OpenAsync().ConfigureAwait(false);

        // Only a cache miss loads the schema. A cache hit that still needs widening reuses the
        // cached lengths, and each widen is re-checked against the live length inside the ALTER
        // batch.
        if (cached == null)
        {
            var loaded = await LoadStringColumnLengthsAsync(conn, schema, physicalTable).ConfigureAwait(false);
            ListColumnCapacityCache.Set(cacheKey, loaded);
            cached = ListColumnCapacityCache.Get(cacheKey);
        }

        foreach (var (column, newLength) in DataTableHelper.ComputeWidenActions(cached, stringValues))
        {
            // Several values may target the same column in a batch, matched without regard to
            // case, so the largest one decides the message figure.
            var neededChars = stringValues
                .Where(v => string.Equals(v.Column, column, StringComparison.OrdinalIgnoreCase))
                .Max(v => v.Chars);

            try
            {
                await WidenColumnAsync(conn, schema, physicalTable, column, newLength, neededChars,
                    logBlockedAsError: blockedByIndex == null).ConfigureAwait(false);
                // The cache is updated only after a widen succeeds or turns out to be a no-op. A
                // blocked column keeps its old cached length, so the next write checks it again.
                ListColumnCapacityCache.Note(cacheKey, column, newLength);
            }
            catch (ColumnGrowthBlockedByIndexException) when (blockedByIndex != null)
            {
                // The column is recorded and the loop goes on, so one blocked column does not stop
                // the other columns from growing.
                blockedByIndex.Add(column);
            }
        }
    }

    /// <summary>
    /// Runs a HUB write and, when a string column turns out to be too short, widens it and retries.
    /// Grows the cached column lengths up front from the sent string values; on SqlException 2628 or
    /// 8152 it re-reads the schema once (the cache may have been stale) and retries exactly once. On
    /// SqlException 1946 (a value is too long for an index key) it throws a friendly
    /// <see cref="ColumnGrowthBlockedByIndexException"/> when the offending key column can be found.
    /// </summary>
    public static async Task<T> ExecuteWithCapacityRetryAsync<T>(
        string connectionString,
        string schema,
        string physicalTable,
        IReadOnlyCollection<(string Column, int Chars)> stringValues,
        Func<Task<T>> write,
        ICollection<string> blockedByIndex = null)
    {
        await EnsureStringColumnCapacityAsync(connectionString, schema, physicalTable, stringValues, blockedByIndex).ConfigureAwait(false);

        try
        {
            return await write().ConfigureAwait(false);
        }
        catch (SqlException ex) when (ex.Number == 2628 || ex.Number == 8152)
        {
            // 2628 and 8152 both report string truncation. A string column is not wide enough, almost
            // always because the cached column lengths were stale. Re-read the schema and retry once.
            Log.Warning(ex, "Truncation on write to [{Schema}].[{Table}] — the cached column lengths were stale (the column was narrowed by another process). Re-reading the schema and retrying once.", schema, physicalTable);
            // The cache must be cleared before calling Ensure again; otherwise the stale entry
            // would satisfy the fast path and the retry would hit the same truncation.
            InvalidateCache(schema, physicalTable);

            await EnsureStringColumnCapacityAsync(connectionString, schema, physicalTable, stringValues, blockedByIndex).ConfigureAwait(false);
            // Only one retry is made: a second truncation from this call goes straight to the
            // caller.
            return await write().ConfigureAwait(false);
        }
        catch (SqlException ex) when (ex.Number == 1946)
        {
            // A value is too long for an index key. Name the column and index when they can be found,
            // otherwise rethrow the original exception.
            await ThrowIndexKeyValueTooLongAsync(connectionString, schema, physicalTable, stringValues, ex).ConfigureAwait(false);
            // Reached only when no key-column offender was found; the bare throw keeps the
            // original 1946 exception and its stack.
            throw;
        }
    }

    /// <summary>
    /// SQL Server refuses to store a value in an index key longer than 1700 bytes (850 nchar), which
    /// surfaces as SqlException 1946 on the write itself. It does NOT say which column / index applies,
    /// so find the likely offenders: written values longer than 850 characters in a column that is a
    /// KEY column of an index. Never truncates; when no offender is found the caller rethrows.
    /// </summary>
    private static async Task ThrowIndexKeyValueTooLongAsync(
        string connectionString, string schema, string physicalTable,
        IReadOnlyCollection<(string Column, int Chars)> stringValues, SqlException inner)
    {
        if (stringValues == null || stringValues.Count == 0)
            return;

        // Only values longer than 850 characters can break the 1700-byte key limit. For example,
        // 900 characters is 1800 bytes in NVARCHAR, over 1700.
        var suspects = stringValues
            .Where(v => v.Chars > DataTableHelper.IndexKeyMaxChars)
            .GroupBy(v => v.Column, StringComparer.OrdinalIgnoreCase)
            .Select(g => (g.Key, g.Max(v => v.Chars)))
            .ToList();
        if (suspects.Count == 0)
            return;

        await using var conn = new SqlConnection(connectionString);
        await conn.OpenAsync().ConfigureAwait(false);

        foreach (var (column, chars) in suspects)
        {
            var (ceiling, indexNames) = await GetColumnIndexCeilingAsync(conn, schema, physicalTable, column).ConfigureAwait(false);
            // An include-only column (ceiling 4000) does not explain a 1946 key error, so it is
            // not blamed.
            if (indexNames != null && ceiling == DataTableHelper.IndexKeyMaxChars)
            {
                var message = $"Cannot store a value of {chars} characters in list column [{schema}].[{physicalTable}].[{column}] " +
                              $"because the database index(es) [{indexNames}] use this column as a KEY column and SQL Server limits " +
                              "index keys to 1700 bytes (850 nchar). The write was rejected to leave " +
                              "the stored data and the index intact. To store longer values, drop the index(es) or change them so this column is an INCLUDE column instead of a key. Please contact your database administrator.";
                Log.Error(inner, message);
                throw new ColumnGrowthBlockedByIndexException(message, physicalTable, column, chars, 850, indexNames);
            }
        }
    }

    /// <summary>
    /// Variant of <see cref="ExecuteWithCapacityRetryAsync{T}"/> for writers that do not return a result.
    /// </summary>
    /// <param name="blockedByIndex">
    /// Optional. Column names whose widen was blocked. Left as null, such a widen throws. Supplying it
    /// records each such column instead, so the caller can finish the batch and surface the blocked
    /// columns afterward.
    /// </param>
    public static Task ExecuteWithCapacityRetryAsync(
        string connectionString,
        string schema,
        string physicalTable,
        IReadOnlyCollection<(string Column, int Chars)> stringValues,
        Func<Task> write,
        ICollection<string> blockedByIndex = null)
        => ExecuteWithCapacityRetryAsync<bool>(connectionString, schema, physicalTable, stringValues, async () =>
        {
            await write().ConfigureAwait(false);
            // A dummy result lets the void writer reuse the generic retry path unchanged.
            return true;
        }, blockedByIndex);

    /// <summary>
    /// Changes the declared length of a list string column to an exact value (-1 = unlimited).
    /// The ALTER only runs when the column's current declared length differs, so a repeated schema
    /// save of an unchanged length is a cheap no-op.
    /// </summary>
    public static async Task SetStringColumnLengthAsync(
        string connectionString,
        string schema,
        string physicalTable,
        string column,
        int newLength,
        int? commandTimeoutSeconds = null)
    {
        await using var conn = new SqlConnection(connectionString);
        await conn.OpenAsync().ConfigureAwait(false);

        // The index ceiling check comes before the ALTER, so a growth past an index cap fails with
        // a clear message instead of a raw SQL error.
        var (ceiling, indexNames) = await GetColumnIndexCeilingAsync(conn, schema, physicalTable, column).ConfigureAwait(false);

        // DeclaredLengthRank is compared rather than raw lengths because -1 means MAX and must
        // rank above every finite length; a plain comparison would treat MAX as the smallest.
        if (indexNames != null && DataTableHelper.DeclaredLengthRank(newLength) > DataTableHelper.DeclaredLengthRank(ceiling))
        {
            ThrowIndexBlockedLengthChange(schema, physicalTable, column, newLength, ceiling, indexNames);
        }

        var currentLength = await GetDeclaredLengthAsync(conn, schema, physicalTable, column).ConfigureAwait(false);

        // A column referenced by an index can never be narrowed, so a shrink fails fast here.
        if (indexNames != null && currentLength.HasValue && DataTableHelper.DeclaredLengthRank(newLength) < DataTableHelper.DeclaredLengthRank(currentLength.Value))
        {
            ThrowIndexBlockedShrink(schema, physicalTable, column, newLength, currentLength.Value, indexNames);
        }

        var typeClause = newLength == -1 ? "NVARCHAR(MAX)" : $"NVARCHAR({newLength})";
        // Doubling ']' keeps each name inside its brackets, and doubling the quote is needed
        // because the ALTER text is itself inside an N'...' literal passed to EXEC.
        var schemaBracketed = schema.Replace("]", "]]").Replace("'", "''");
        var tableBracketed = physicalTable.Replace("]", "]]").Replace("'", "''");
        var columnBracketed = column.Replace("]", "]]").Replace("'", "''");

        // Drop and recreate the column's default constraint in the same transaction as the ALTER,
        // since SQL Server will not alter a column while a default depends on it. Everything is gated
        // on an actual length change, so an unchanged length never drops the default.
        var alterSql = $@"
                    DECLARE @cur int = (SELECT CASE WHEN max_length = -1 THEN -1 ELSE max_length / 2 END
                                        FROM sys.columns WHERE object_id = OBJECT_ID(@obj) AND name = @col);
                    IF @cur IS NOT NULL AND @cur <> @target
                    BEGIN
                        BEGIN TRAN;
                        BEGIN TRY
                            DECLARE @dcName sysname = NULL, @dcDef nvarchar(max) = NULL, @stmt nvarchar(max);
                            SELECT @dcName = dc.name, @dcDef = dc.definition
                            FROM sys.default_constraints dc
                            JOIN sys.columns c ON c.object_id = dc.parent_object_id AND c.column_id = dc.parent_column_id
                            WHERE dc.parent_object_id = OBJECT_ID(@obj) AND c.name = @col;
                            IF @dcName IS NOT NULL
                            BEGIN
                                SET @stmt = N'ALTER TABLE [{schemaBracketed}].[{tableBracketed}] DROP CONSTRAINT ' + QUOTENAME(@dcName);
                                EXEC sp_executesql @stmt;
                            END
                            EXEC(N'ALTER TABLE [{schemaBracketed}].[{tableBracketed}] ALTER COLUMN [{columnBracketed}] {typeClause} NOT NULL');
                            IF @dcDef IS NOT NULL
                            BEGIN
                                SET @stmt = N'ALTER TABLE [{schemaBracketed}].[{tableBracketed}] ADD DEFAULT ' + @dcDef + N' FOR [{columnBracketed}]';
                                EXEC sp_executesql @stmt;
                            END
                            COMMIT;
                        END TRY
                        BEGIN CATCH
                            ROLLBACK;
                            THROW;
                        END CATCH
                    END";

        await using var cmd = new SqlCommand(alterSql, conn);
        if (commandTimeoutSeconds.HasValue)
            cmd.CommandTimeout = commandTimeoutSeconds.Value;
        // The object name goes in as a parameter to OBJECT_ID; only the DDL text has to be built
        // by string concatenation.
        cmd.Parameters.AddWithValue("@obj", QualifiedObject(schema, physicalTable));
        cmd.Parameters.AddWithValue("@col", column);
        cmd.Parameters.AddWithValue("@target", newLength);

        try
        {
            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
        }
        catch (SqlException ex) when (ex.Number == 4922 || ex.Number == 5074)
        {
            // 4922/5074 = another database object references this column and blocks the change.
            // Re-read the index information to tell an index block from a non-index block
            // (mirrors WidenColumnAsync).
            var (errCeiling, errIndexNames) = await GetColumnIndexCeilingAsync(conn, schema, physicalTable, column).ConfigureAwait(false);
            if (errIndexNames != null)
            {
                var currentLengthOnError = await GetDeclaredLengthAsync(conn, schema, physicalTable, column).ConfigureAwait(false);
                // Inside the catch, a shrink is reported as a shrink because no smaller target
                // would work; any other change is reported as a cap.
                if (currentLengthOnError.HasValue && DataTableHelper.DeclaredLengthRank(newLength) < DataTableHelper.DeclaredLengthRank(currentLengthOnError.Value))
                {
                    ThrowIndexBlockedShrink(schema, physicalTable, column, newLength, currentLengthOnError.Value, errIndexNames, ex);
                }

                ThrowIndexBlockedLengthChange(schema, physicalTable, column, newLength, errCeiling, errIndexNames, ex);
            }

            // A non-index block reports 0 for an unlimited target, since the needed-characters
            // figure in the message has no meaning for MAX.
            ThrowObjectBlockedGrowth(schema, physicalTable, column, newLength == -1 ? 0 : newLength, ex);
        }

        // The cache is dropped after any successful call, whether or not the ALTER ran, so the
        // next write re-reads the true lengths, including after a shrink.
        ListColumnCapacityCache.Invalidate(schema + "." + physicalTable);
    }

    /// <summary>
    /// Returns the declared character length of every NVARCHAR column of a list sheet, keyed by column
    /// name. -1 means unlimited (NVARCHAR(MAX)).
    /// </summary>
    public static async Task<Dictionary<string, int>> GetStringColumnLengthsAsync(
        string connectionString, string schema, string physicalTable)
    {
        await using var conn = new SqlConnection(connectionString);
        await conn.OpenAsync().ConfigureAwait(false);
        return await LoadStringColumnLengthsAsync(conn, schema, physicalTable).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the CURRENT SQL type name of EVERY column of a list sheet, keyed by column name
    /// (nvarchar, varchar, int, datetime2, nchar, ...).
    /// </summary>
    public static async Task<Dictionary<string, string>> GetColumnSqlTypeNamesAsync(
        string connectionString, string schema, string physicalTable)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        await using var conn = new SqlConnection(connectionString);
        await conn.OpenAsync().ConfigureAwait(false);

        await using var cmd = new SqlCommand(@"
SELECT c.name AS ColName, t.name AS TypeName
FROM sys.columns c
JOIN sys.types t ON t.user_type_id = c.user_type_id
WHERE c.object_id = OBJECT_ID(@obj)", conn);
        cmd.Parameters.AddWithValue("@obj", QualifiedObject(schema, physicalTable));

        await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            result[(string)reader["ColName"]] = (string)reader["TypeName"];
        }

        return result;
    }

    private static async Task<int?> GetDeclaredLengthAsync(SqlConnection conn, string schema, string physicalTable, string column)
    {
        await using var cmd = new SqlCommand(@"
SELECT CASE WHEN c.max_length = -1 THEN -1 ELSE c.max_length / 2 END AS Len
FROM sys.columns c
WHERE c.object_id = OBJECT_ID(@obj) AND c.name = @col AND c.system_type_id = 231", conn);
        cmd.Parameters.AddWithValue("@obj", QualifiedObject(schema, physicalTable));
        cmd.Parameters.AddWithValue("@col", column);

        var result = await cmd.ExecuteScalarAsync().ConfigureAwait(false);
        // ExecuteScalar yields null when no row matches, which covers a missing column and a
        // column that is not NVARCHAR (system_type_id 231), so callers receive null and skip the
        // shrink check.
        return result == null || result == DBNull.Value ? (int?)null : Convert.ToInt32(result);
    }

    private static async Task<Dictionary<string, int>> LoadStringColumnLengthsAsync(SqlConnection conn, string schema, string physicalTable)
    {
        var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        await using var cmd = new SqlCommand(@"
SELECT c.name AS ColName,
       CASE WHEN c.max_length = -1 THEN -1 ELSE c.max_length / 2 END AS Len
FROM sys.columns c
WHERE c.object_id = OBJECT_ID(@obj) AND c.system_type_id = 231", conn);
        cmd.Parameters.AddWithValue("@obj", QualifiedObject(schema, physicalTable));

        await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            result[(string)reader["ColName"]] = Convert.ToInt32(reader["Len"]);
        }

        return result;
    }

    private static async Task WidenColumnAsync(SqlConnection conn, string schema, string physicalTable, string column, int newLength, int neededChars, bool logBlockedAsError = true)
    {
        // Indexes are read before the ALTER because a covered column may grow only up to its
        // ceiling, and MAX is never allowed for a covered column.
        var (ceiling, indexNames) = await GetColumnIndexCeilingAsync(conn, schema, physicalTable, column).ConfigureAwait(false);

        // SQL Server permits a column referenced by an index to grow only up to the index limit.
        if (indexNames != null && DataTableHelper.DeclaredLengthRank(newLength) > DataTableHelper.DeclaredLengthRank(ceiling))
        {
            ThrowIndexBlockedGrowth(schema, physicalTable, column, neededChars, ceiling, indexNames, null, logBlockedAsError);
        }

        // The ALTER always writes NOT NULL, so these list columns are assumed to be non-nullable;
        // an ALTER COLUMN without it would make the column nullable.
        var typeClause = newLength == -1 ? "NVARCHAR(MAX)" : $"NVARCHAR({newLength})";
        var schemaBracketed = schema.Replace("]", "]]").Replace("'", "''");
        var tableBracketed = physicalTable.Replace("]", "]]").Replace("'", "''");
        var columnBracketed = column.Replace("]", "]]").Replace("'", "''");

        // The ALTER only runs when the column actually grows. For a widen to NVARCHAR(MAX) the column's
        // default constraint is dropped and recreated in the same transaction, so a failed widen can
        // never leave a column without its default.
        var alterSql = $@"
                    DECLARE @cur int = (SELECT CASE WHEN max_length = -1 THEN -1 ELSE max_length / 2 END
                                        FROM sys.columns WHERE object_id = OBJECT_ID(@obj) AND name = @col);
                    IF @cur IS NOT NULL AND @cur <> -1 AND (@target = -1 OR @cur < @target)
                    BEGIN
                        BEGIN TRAN;
                        BEGIN TRY
                            DECLARE @dcName sysname = NULL, @dcDef nvarchar(max) = NULL, @stmt nvarchar(max);
                            IF @target = -1
                            BEGIN
                                SELECT @dcName = dc.name, @dcDef = dc.definition
                                FROM sys.default_constraints dc
                                JOIN sys.columns c ON c.object_id = dc.parent_object_id AND c.column_id = dc.parent_column_id
                                WHERE dc.parent_object_id = OBJECT_ID(@obj) AND c.name = @col;
                                IF @dcName IS NOT NULL
                                BEGIN
                                    SET @stmt = N'ALTER TABLE [{schemaBracketed}].[{tableBracketed}] DROP CONSTRAINT ' + QUOTENAME(@dcName);
                                    EXEC sp_executesql @stmt;
                                END
                            END
                            EXEC(N'ALTER TABLE [{schemaBracketed}].[{tableBracketed}] ALTER COLUMN [{columnBracketed}] {typeClause} NOT NULL');
                            IF @target = -1 AND @dcDef IS NOT NULL
                            BEGIN
                                SET @stmt = N'ALTER TABLE [{schemaBracketed}].[{tableBracketed}] ADD DEFAULT ' + @dcDef + N' FOR [{columnBracketed}]';
                                EXEC sp_executesql @stmt;
                            END
                            COMMIT;
                        END TRY
                        BEGIN CATCH
                            ROLLBACK;
                            THROW;
                        END CATCH
                    END";

        await using var cmd = new SqlCommand(alterSql, conn);

        cmd.Parameters.AddWithValue("@obj", QualifiedObject(schema, physicalTable));
        cmd.Parameters.AddWithValue("@col", column);
        cmd.Parameters.AddWithValue("@target", newLength);

        try
        {
            await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
        }
        catch (SqlException ex) when (ex.Number == 4922 || ex.Number == 5074)
        {
            // 4922/5074 mean another database object references this column and blocks the change.
            // Re-read the column's index information so an index that the first read missed still
            // produces the precise message, otherwise fall back to the dependent-object message.
            var (retryCeiling, retryIndexNames) = await GetColumnIndexCeilingAsync(conn, schema, physicalTable, column).ConfigureAwait(false);
            // The index is read a second time because one may have been created between the first
            // read and the ALTER.
            if (retryIndexNames != null)
            {
                ThrowIndexBlockedGrowth(schema, physicalTable, column, neededChars, retryCeiling, retryIndexNames, ex, logBlockedAsError);
            }
            else
            {
                ThrowObjectBlockedGrowth(schema, physicalTable, column, neededChars, ex, logBlockedAsError);
            }
        }
    }

    /// <summary>
    /// Reads whether the column is covered by a clustered or non-clustered index and, when it is, the
    /// widen ceiling: 850 nchar when the column is a key column of any such index (the 1700-byte key
    /// limit), otherwise 4000 nchar for an included column. Returns (-1, null) when no index covers
    /// the column; otherwise the index names joined by ", ".
    /// </summary>
    private static async Task<(int Ceiling, string IndexNames)> GetColumnIndexCeilingAsync(
        SqlConnection conn, string schema, string physicalTable, string column)
    {
        await using var cmd = new SqlCommand(@"
SELECT i.name AS IndexName, ic.is_included_column
FROM sys.indexes i
JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
WHERE ic.object_id = OBJECT_ID(@obj) AND c.name = @col AND i.type IN (1, 2);", conn);

        cmd.Parameters.AddWithValue("@obj", QualifiedObject(schema, physicalTable));
        cmd.Parameters.AddWithValue("@col", column);

        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        bool isKeyColumn = false;

        await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            var name = reader["IndexName"] as string;
            // Heap rows are already excluded by i.type IN (1, 2); this guard only skips a null or
            // empty name.
            if (name != null && !string.IsNullOrEmpty(name))
            {
                names.Add(name);
            }

            // One key membership is enough: any index that uses the column as a key sets the lower
            // ceiling of 850 for all of them.
            if (!(bool)reader["is_included_column"])
            {
                isKeyColumn = true;
            }
        }

        if (names.Count == 0)
        {
            return (-1, null);
        }

        // 850 nchar is 1700 bytes, the key limit. 4000 is the largest finite NVARCHAR, so an
        // include-only column can reach it but not MAX.
        var ceiling = isKeyColumn ? DataTableHelper.IndexKeyMaxChars : DataTableHelper.MaxNonLobStringLength;
        return (ceiling, string.Join(", ", names));
    }

    private static void ThrowIndexBlockedGrowth(string schema, string physicalTable, string column, int neededChars, int ceiling, string indexNames, Exception inner = null, bool logAsError = true)
    {
        var ceilingText = ceiling == -1 ? "NVARCHAR(MAX)" : $"{ceiling} characters";
        var cause = ceiling == 850
            ? "the column is a KEY column of that index and SQL Server limits index keys to 1700 bytes (850 nchar)"
            : "a column referenced by an index cannot be converted to NVARCHAR(MAX)";
        var message = $"Cannot auto-grow list column [{schema}].[{physicalTable}].[{column}] to fit a value of {neededChars} characters " +
                      $"because the database index(es) [{indexNames}] cap this column at {ceilingText} ({cause}). " +
                      "The write was rejected to avoid truncating data and to leave the index intact. Please contact your database administrator.";
        LogBlocked(message, inner, logAsError);
        throw new ColumnGrowthBlockedByIndexException(message, physicalTable, column, neededChars, ceiling, indexNames);
    }

    private static void ThrowIndexBlockedLengthChange(string schema, string physicalTable, string column, int requestedLength, int ceiling, string indexNames, Exception inner = null)
    {
        var requestedText = requestedLength == -1 ? "Unlimited (NVARCHAR(MAX))" : $"{requestedLength} characters";
        var ceilingText = ceiling == -1 ? "NVARCHAR(MAX)" : $"{ceiling} characters";
        var cause = ceiling == 850
            ? "the column is a KEY column of that index and SQL Server limits index keys to 1700 bytes (850 nchar)"
            : "a column referenced by an index cannot be converted to NVARCHAR(MAX)";
        var message = $"Cannot set the length of list column [{schema}].[{physicalTable}].[{column}] to {requestedText} " +
                      $"because the database index(es) [{indexNames}] cap this column at {ceilingText} ({cause}). " +
                      "Choose a smaller length. Please contact your database administrator.";
        if (inner != null) Log.Error(inner, message); else Log.Error(message);
        throw new ColumnGrowthBlockedByIndexException(message, physicalTable, column, requestedLength, ceiling, indexNames);
    }

    /// <summary>
    /// Message for SHRINKING a column that an index references. Deliberately different wording from
    /// <see cref="ThrowIndexBlockedLengthChange"/>, which reports an index cap: SQL Server never allows
    /// such a column to be narrowed, so no smaller target would work. The exception type is identical,
    /// only the message differs.
    /// </summary>
    private static void ThrowIndexBlockedShrink(string schema, string physicalTable, string column, int requestedLength, int currentLength, string indexNames, Exception inner = null)
    {
        var requestedText = requestedLength == -1 ? "Unlimited (NVARCHAR(MAX))" : $"{requestedLength} characters";
        var currentText = currentLength == -1 ? "Unlimited (NVARCHAR(MAX))" : $"{currentLength} characters";
        var message = $"Cannot size list column [{schema}].[{physicalTable}].[{column}] down from {currentText} to {requestedText} " +
                      $"because the database index(es) [{indexNames}] reference this column. SQL Server only allows a column an " +
                      $"index references to be made wider, never narrower — no smaller target would work either. To size this column down, drop the index(es) [{indexNames}], " +
                      "size the column down, then recreate the index(es). The column keeps its current length and the index(es) are left intact. " +
                      "Please contact your database administrator.";
        if (inner != null) Log.Error(inner, message); else Log.Error(message);
        throw new ColumnGrowthBlockedByIndexException(message, physicalTable, column, requestedLength, currentLength, indexNames);
    }

    private static void ThrowObjectBlockedGrowth(string schema, string physicalTable, string column, int neededChars, Exception inner, bool logAsError = true)
    {
        // Reached on 4922/5074 when no index covers the column but another database object (a CHECK
        // constraint, computed column, or schema-bound view/function) does.
        var message = $"Cannot auto-grow list column [{schema}].[{physicalTable}].[{column}] to fit a value of {neededChars} characters " +
                      "because a database object (such as a CHECK constraint, computed column, or schema-bound object) created " +
                      "directly on the database references this column and blocks the change. The write was rejected to avoid " +
                      "truncating data and to leave that object intact. Please contact your database administrator.";
        LogBlocked(message, inner, logAsError);
        // The index exception type is reused with ceiling -1 and no index names; a catch on that
        // type therefore also sees blocks caused by other objects.
        throw new ColumnGrowthBlockedByIndexException(message, physicalTable, column, neededChars, -1, null);
    }

    /// <summary>
    /// Logs a blocked widen at ERROR or, when <paramref name="logAsError"/> is false, at WARNING.
    /// The thrown exception is identical either way, only the log level differs.
    /// </summary>
    private static void LogBlocked(string message, Exception inner, bool logAsError)
    {
        if (logAsError)
        {
            if (inner != null) Log.Error(inner, message); else Log.Error(message);
        }
        else
        {
            if (inner != null) Log.Warning(inner, message); else Log.Warning(message);
        }
    }

    private static string QualifiedObject(string schema, string physicalTable)
    {
        // Only ']' is escaped here, because the value travels as a parameter and needs no quote
        // doubling, unlike the inline DDL.
        var schemaClosed = schema.Replace("]", "]]");
        var tableClosed = physicalTable.Replace("]", "]]");
        return $"[{schemaClosed}].[{tableClosed}]";
    }
}
