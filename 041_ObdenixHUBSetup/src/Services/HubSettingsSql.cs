using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// SQL Server store for the <c>Settings</c> rows (keyed by <c>SettingName</c>).
/// </summary>
internal static class HubSettingsSql
{
    /// <summary>Opens a connection for the store. The caller owns — and must await-dispose — it.</summary>
    public static async Task<IHubSettingsStore> OpenAsync(string connectionString, CancellationToken cancellationToken)
    {
        // A blank string is rejected here rather than left to SqlConnection, so the caller gets
        // one clear message instead of a driver error.
        if (string.IsNullOrWhiteSpace(connectionString))
            throw new System.InvalidOperationException("No database connection string is available.");

        // The connection is created outside the try so the catch can dispose it; once OpenAsync
        // succeeds, ownership passes to the returned store.
        var connection = new SqlConnection(connectionString);
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // A failed or cancelled open would otherwise leak the connection, because no store
            // exists yet to dispose it.
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
        return new SqlStore(connection);
    }

    private sealed class SqlStore : IHubSettingsStore, System.IAsyncDisposable
    {
        private readonly SqlConnection _connection;
        public SqlStore(SqlConnection connection) => _connection = connection;

        public async Task<(bool Found, string? Value)> ReadAsync(string settingName, CancellationToken cancellationToken)
        {
            await using var cmd = new SqlCommand(
                "SELECT SettingValue FROM Settings WHERE SettingName = @n", _connection);
            cmd.Parameters.AddWithValue("@n", settingName);
            // A missing row and a non-string value both yield (false, null), so a stored NULL
            // reads the same as an absent setting.
            return await cmd.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) is string value
                ? (true, value)
                : (false, null);
        }

        public async Task UpsertAsync(string settingName, string? value, string? settingType, string? description,
                                       CancellationToken cancellationToken)
        {
            // SQL Server has no native UPSERT on older versions, so this is an
            // UPDATE-then-INSERT.
            await using var cmd = new SqlCommand(
                "IF EXISTS (SELECT 1 FROM Settings WHERE SettingName = @n)\r\n                          UPDATE Settings SET SettingValue = @v WHERE SettingName = @n\r\n                      ELSE\r\n                          INSERT INTO Settings (SettingName, SettingValue, SettingType, SettingDescription)\r\n                          VALUES (@n, @v, @t, @d)",
                _connection);
            cmd.Parameters.AddWithValue("@n", settingName);
            // A null value is written as an empty string, so a value written as null reads back as
            // (true, "") rather than as missing.
            cmd.Parameters.AddWithValue("@v", value ?? string.Empty);
            // Type and description are used only by the INSERT branch; an existing row keeps the
            // type and description it already has.
            cmd.Parameters.AddWithValue("@t", settingType ?? "PlainText");
            // The cast to object lets the null coalesce to DBNull, which is what sends SQL NULL.
            cmd.Parameters.AddWithValue("@d", (object?)description ?? System.DBNull.Value);
            await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        // The tables read below may not exist yet on an older database. OBJECT_ID guards
        // the probe so a missing table reads as an empty result, not a failure.

        public Task<IReadOnlyList<string>> ReadStoredFileNamesAsync(CancellationToken cancellationToken)
        {
            return ReadColumnAsync(
                "IF OBJECT_ID(N'dbo.FileManagementBlobHeads', N'U') IS NOT NULL\r\n                          SELECT UniqueNameOnDisk FROM dbo.FileManagementBlobHeads\r\n                          WHERE IsDirectory = 0 AND UniqueNameOnDisk IS NOT NULL", cancellationToken);
        }

        public Task<IReadOnlyList<string>> ReadFlowApplicationIdsAsync(CancellationToken cancellationToken)
        {
            return ReadColumnAsync(
                "IF OBJECT_ID(N'dbo.HubFlowProjects', N'U') IS NOT NULL\r\n                          SELECT ApplicationId FROM dbo.HubFlowProjects WHERE ApplicationId IS NOT NULL", cancellationToken);
        }

        /// <summary>
        /// Reads a single-column result set into a list of non-null strings. Shared by the
        /// two reads above; returns empty when there are no such rows.
        /// </summary>
        private async Task<IReadOnlyList<string>> ReadColumnAsync(string sql, CancellationToken cancellationToken)
        {
            var values = new List<string>();
            await using var cmd = new SqlCommand(sql, _connection);
            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                if (!reader.IsDBNull(0))
                    values.Add(reader.GetString(0));
            // When the guarded table is absent, the IF sends no SELECT and the reader has no rows,
            // so this returns an empty list.
            return values;
        }

        /// <summary>
        /// Disposing the store closes the connection it was given by OpenAsync.
        /// </summary>
        public ValueTask DisposeAsync() => _connection.DisposeAsync();
    }
}
