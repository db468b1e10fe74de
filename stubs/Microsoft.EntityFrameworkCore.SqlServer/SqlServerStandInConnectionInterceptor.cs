// Stand-in for the SQL Server database the HUB's setup creates: when a context first opens a SQLite file that holds
// no tables, the context's model creates its schema there; every opened connection gets the SQL Server built-in
// functions and the schemas the HUB names (see SqlServerStandIn).
using System.Collections.Concurrent;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace Microsoft.EntityFrameworkCore;

internal sealed class SqlServerStandInConnectionInterceptor : DbConnectionInterceptor
{
    internal static readonly SqlServerStandInConnectionInterceptor Instance = new();

    private static readonly ConcurrentDictionary<string, bool> Prepared = new();

    private static readonly object Gate = new();

    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData) => Prepare(connection, eventData.Context);

    public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        Prepare(connection, eventData.Context);
        return Task.CompletedTask;
    }

    private static void Prepare(DbConnection connection, DbContext context)
    {
        var sqlite = (SqliteConnection)connection;
        SqlServerStandIn.PrepareConnection(sqlite);

        if (context == null || IsPrepared(sqlite.ConnectionString, context.GetType()))
        {
            return;
        }

        lock (Gate)
        {
            if (IsPrepared(sqlite.ConnectionString, context.GetType()))
            {
                return;
            }

            using var command = sqlite.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'";
            if (Convert.ToInt64(command.ExecuteScalar()) == 0)
            {
                context.GetService<IRelationalDatabaseCreator>().CreateTables();
            }

            Prepared[KeyOf(sqlite.ConnectionString, context.GetType())] = true;
        }
    }

    internal static bool IsPrepared(string connectionString, Type contextType) => Prepared.ContainsKey(KeyOf(connectionString, contextType));

    private static string KeyOf(string connectionString, Type contextType)
        => Path.GetFullPath(new SqliteConnectionStringBuilder(connectionString).DataSource) + "|" + contextType.FullName;
}
