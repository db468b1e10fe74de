// Stand-in for the SQL Server behind Microsoft.Data.SqlClient: the SQLite file named by the connection string's
// Data Source takes its place. It turns a SqlClient connection string into a SQLite one and prepares each opened
// SQLite connection to resolve names as SQL Server does: the file's own schema is named dbo (SQLite keeps "main" as
// its other name), the list schemas variablelist and flowlist are files beside it, attached under those names; and
// it gives the SQL Server built-in functions the HUB model's default and computed values and its SQL call (getdate,
// getutcdate, newid, and object_id/object_name over SQLite's schema tables).
using System.Data.Common;
using Microsoft.Data.Sqlite;
using SQLitePCL;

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

    /// <summary>The schemas the HUB's SQL names: dbo is the database file itself, the others are attached files.</summary>
    private static readonly string[] Schemas = ["dbo", "variablelist", "flowlist"];

    /// <summary>SQL Server object ids are numbers: here the schema's place in <see cref="Schemas"/> times this, plus
    /// the row id of the object's row in that schema's sqlite_master.</summary>
    private const long ObjectIdsPerSchema = 100_000_000;

    /// <summary>SQLite keeps the pointer it is given as the main schema's name for as long as the connection is open.</summary>
    private static readonly IntPtr MainSchemaName = System.Runtime.InteropServices.Marshal.StringToCoTaskMemUTF8("dbo");

    /// <summary>SQLITE_DBCONFIG_MAINDBNAME.</summary>
    private const int DbConfigMainDbName = 1000;

    internal static void PrepareConnection(SqliteConnection connection)
    {
        connection.CreateFunction("getdate", () => DateTime.Now);
        connection.CreateFunction("getutcdate", () => DateTime.UtcNow);
        connection.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());

        // Deterministic, as SQLite asks of a function in a computed column (the model's object_name columns).
        connection.CreateFunction("object_id", (string name) => ObjectId(connection, name, null), isDeterministic: true);
        connection.CreateFunction("object_id", (string name, string type) => ObjectId(connection, name, type), isDeterministic: true);
        connection.CreateFunction("object_name", (long? objectId) => ObjectName(connection, objectId), isDeterministic: true);
        // OBJECT_SCHEMA_NAME is not given: the SQL that calls it joins names with '+', which SQLite takes as a sum and
        // would store as 0; without the function that SQL fails before it writes.

        if (connection.State == System.Data.ConnectionState.Open)
        {
            raw.sqlite3_db_config(connection.Handle, DbConfigMainDbName, MainSchemaName, 0, 0);
            AttachSchemas(connection);
        }
    }

    private static void AttachSchemas(SqliteConnection connection)
    {
        var dataSource = new SqliteConnectionStringBuilder(connection.ConnectionString).DataSource;
        if (string.IsNullOrEmpty(dataSource)
            || dataSource == ":memory:" || dataSource.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // A pooled connection keeps what was attached when it was first opened.
        var attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var list = connection.CreateCommand())
        {
            list.CommandText = "SELECT name FROM pragma_database_list";
            using var reader = list.ExecuteReader();
            while (reader.Read())
            {
                attached.Add(reader.GetString(0));
            }
        }

        foreach (var schema in Schemas.Skip(1))
        {
            if (attached.Contains(schema))
            {
                continue;
            }

            using var attach = connection.CreateCommand();
            attach.CommandText = $"ATTACH DATABASE @file AS \"{schema}\"";
            attach.Parameters.AddWithValue("@file", SchemaFile(dataSource, schema));
            attach.ExecuteNonQuery();
        }
    }

    /// <summary>/data/ObdenixHub.db holds the variablelist schema in /data/ObdenixHub.variablelist.db.</summary>
    private static string SchemaFile(string dataSource, string schema)
        => Path.Combine(Path.GetDirectoryName(dataSource) ?? string.Empty,
            Path.GetFileNameWithoutExtension(dataSource) + "." + schema + Path.GetExtension(dataSource));

    /// <summary>
    /// OBJECT_ID('[schema].[name]' or 'schema.name' or 'name' in dbo, optionally 'database.schema.name'): the id of a
    /// table or view that exists, else NULL. The type 'U' asks for a table, 'V' for a view.
    /// </summary>
    private static long? ObjectId(SqliteConnection connection, string name, string type)
    {
        if (name == null)
        {
            return null;
        }

        var parts = name.Split('.').Select(p => p.Trim().Trim('[', ']', '"')).ToArray();
        var schema = parts.Length > 1 ? parts[^2] : "dbo";
        var index = Array.FindIndex(Schemas, s => s.Equals(schema, StringComparison.OrdinalIgnoreCase));
        var types = type?.Trim().ToUpperInvariant() switch
        {
            null => "'table', 'view'",
            "U" => "'table'",
            "V" => "'view'",
            _ => null
        };
        if (index < 0 || types == null || parts.Length > 3)
        {
            return null;
        }

        var rowId = QuerySchemaTable(connection, index, $"SELECT rowid FROM sqlite_master WHERE type IN ({types}) AND name = ?1 COLLATE NOCASE",
            stmt => raw.sqlite3_bind_text(stmt, 1, parts[^1]), stmt => raw.sqlite3_column_int64(stmt, 0));
        return rowId == null ? null : (index + 1) * ObjectIdsPerSchema + (long)rowId;
    }

    /// <summary>OBJECT_NAME(id): the name (without its schema) of the table or view the id stands for, else NULL.</summary>
    private static string ObjectName(SqliteConnection connection, long? objectId)
    {
        if (objectId is not > 0)
        {
            return null;
        }

        var index = (int)(objectId.Value / ObjectIdsPerSchema) - 1;
        if (index < 0 || index >= Schemas.Length)
        {
            return null;
        }

        return (string)QuerySchemaTable(connection, index, "SELECT name FROM sqlite_master WHERE type IN ('table', 'view') AND rowid = ?1",
            stmt => raw.sqlite3_bind_int64(stmt, 1, objectId.Value % ObjectIdsPerSchema), stmt => raw.sqlite3_column_text(stmt, 0).utf8_to_string());
    }

    /// <summary>
    /// Reads one value of a schema's sqlite_master on the connection's own handle: a function runs inside a
    /// statement, where a command of the connection would need the connection's open transaction.
    /// </summary>
    private static object QuerySchemaTable(SqliteConnection connection, int schemaIndex, string sql, Action<sqlite3_stmt> bind, Func<sqlite3_stmt, object> read)
    {
        var schema = Schemas[schemaIndex] == "dbo" ? "main" : Schemas[schemaIndex];
        sql = sql.Replace("FROM sqlite_master", $"FROM \"{schema}\".sqlite_master");
        if (raw.sqlite3_prepare_v2(connection.Handle, sql, out sqlite3_stmt stmt) != raw.SQLITE_OK)
        {
            // The schema is not attached (an in-memory database): it holds no objects.
            stmt.Dispose();
            return null;
        }

        using (stmt)
        {
            bind(stmt);
            return raw.sqlite3_step(stmt) == raw.SQLITE_ROW ? read(stmt) : null;
        }
    }
}
