// Stand-in for the SQL Server behind Microsoft.Data.SqlClient: the SQLite file named by the connection string's
// Data Source takes its place. It turns a SqlClient connection string into a SQLite one and gives each opened
// SQLite connection the SQL Server built-in functions that the HUB model's default and computed values call.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

internal static class SqlServerStandIn
{
    /// <summary>
    /// Keeps the keys SQLite knows (Data Source, Mode, Cache, Pooling, Default Timeout, ...) and drops the SQL
    /// Server ones (Application Name, Max Pool Size, Initial Catalog, Integrated Security, ...).
    /// </summary>
    internal static string ToSqliteConnectionString(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            return connectionString;
        }

        var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
        var target = new SqliteConnectionStringBuilder();
        foreach (string key in source.Keys)
        {
            try
            {
                target[key] = source[key];
            }
            catch (ArgumentException)
            {
                // A SQL Server keyword SQLite has no use for.
            }
        }

        return target.ConnectionString;
    }

    internal static void AddBuiltInFunctions(SqliteConnection connection)
    {
        connection.CreateFunction("getdate", () => DateTime.Now);
        connection.CreateFunction("getutcdate", () => DateTime.UtcNow);
        connection.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());

        // SQL Server's object ids have no counterpart in SQLite: no id names an object here.
        connection.CreateFunction("object_name", (long? objectId) => (string)null, isDeterministic: true);
    }
}
