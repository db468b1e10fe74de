// Stand-in for the SQL Server behind Microsoft.Data.SqlClient: the SQLite file named by the connection string's
// Data Source takes its place. It turns a SqlClient connection string into a SQLite one and prepares each opened
// SQLite connection to resolve names as SQL Server does: the file's own schema is named dbo (SQLite keeps "main" as
// its other name), the list schemas variablelist and flowlist are files beside it, attached under those names; and
// it gives the SQL Server built-in functions the HUB's SQL calls (getdate, getutcdate, sysdatetime, newid, object_id,
// object_name and object_schema_name over SQLite's schema tables, schema_id, schema_name, quotename, len, datalength
// (of nvarchar text, two bytes a character), charindex, format, ident_current, and CAST/CONVERT as sqlserver_convert). Foreign keys are enforced, as on SQL Server.
using System.Data.Common;
using System.Globalization;
using System.Text;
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
    internal static readonly string[] Schemas = ["dbo", "variablelist", "flowlist"];

    /// <summary>SQL Server object ids are numbers: here the schema's place in <see cref="Schemas"/> times this, plus
    /// the row id of the object's row in that schema's sqlite_master.</summary>
    internal const long ObjectIdsPerSchema = 100_000_000;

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
        connection.CreateFunction("object_schema_name", (long? objectId) => ObjectName(connection, objectId) == null ? null : Schemas[objectId.Value / ObjectIdsPerSchema - 1]);
        connection.CreateFunction("schema_id", (string name) => Array.FindIndex(Schemas, s => s.Equals(name, StringComparison.OrdinalIgnoreCase)) is var i and >= 0 ? i + 1 : (long?)null);
        connection.CreateFunction("schema_name", () => "dbo");
        connection.CreateFunction("schema_name", (long? id) => id is > 0 and <= 3 ? Schemas[id.Value - 1] : null);
        connection.CreateFunction("quotename", (string name) => Quote(name, "["), isDeterministic: true);
        connection.CreateFunction("quotename", (string name, string quote) => Quote(name, quote), isDeterministic: true);
        connection.CreateFunction("len", (object value) => value == null ? null : (long?)Convert.ToString(value, CultureInfo.InvariantCulture).TrimEnd(' ').Length, isDeterministic: true);
        connection.CreateFunction("charindex", (string find, string text) => CharIndex(find, text, 1), isDeterministic: true);
        connection.CreateFunction("charindex", (string find, string text, long start) => CharIndex(find, text, start), isDeterministic: true);
        connection.CreateFunction("format", (object value, string format, string culture) => Format(value, format, culture), isDeterministic: true);
        connection.CreateFunction("format", (object value, string format) => Format(value, format, null), isDeterministic: true);
        connection.CreateFunction("datalength", (object value) => value switch
        {
            null => (long?)null,
            string text => text.Length * 2L,
            byte[] bytes => bytes.LongLength,
            _ => 8L
        }, isDeterministic: true);
        connection.CreateFunction("sysdatetime", () => DateTime.Now);
        connection.CreateFunction("ident_current", (string name) => IdentCurrent(connection, name));
        connection.CreateFunction("sqlserver_convert", (object value, string type, long tryConvert) => ConvertValue(value, type, tryConvert != 0), isDeterministic: true);
        SqlServerCatalog.RegisterFunctions(connection);

        if (connection.State == System.Data.ConnectionState.Open)
        {
            raw.sqlite3_db_config(connection.Handle, DbConfigMainDbName, MainSchemaName, 0, 0);
            AttachSchemas(connection);
            if (raw.sqlite3_get_autocommit(connection.Handle) != 0)
            {
                SqliteStatements.Execute(connection, "PRAGMA foreign_keys = ON");
            }
        }
    }

    /// <summary>'[schema].[name]', 'schema.name', '"name"' or 'name' as its parts, the quotes taken off.</summary>
    internal static string[] SplitName(string name)
    {
        var parts = new List<string>();
        var part = new StringBuilder();
        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            if (c is '[' or '"')
            {
                var close = c == '[' ? ']' : '"';
                for (i++; i < name.Length; i++)
                {
                    if (name[i] == close && (i + 1 >= name.Length || name[i + 1] != close))
                    {
                        break;
                    }

                    part.Append(name[i]);
                    if (name[i] == close)
                    {
                        i++;
                    }
                }
            }
            else if (c == '.')
            {
                parts.Add(part.ToString().Trim());
                part.Clear();
            }
            else
            {
                part.Append(c);
            }
        }

        parts.Add(part.ToString().Trim());
        return parts.ToArray();
    }

    private static string Quote(string name, string quote)
    {
        if (name == null || name.Length > 128)
        {
            return null;
        }

        return quote switch
        {
            "[" or "]" => "[" + name.Replace("]", "]]") + "]",
            "'" => "'" + name.Replace("'", "''") + "'",
            "\"" => "\"" + name.Replace("\"", "\"\"") + "\"",
            _ => null
        };
    }

    private static long? CharIndex(string find, string text, long start)
        => find == null || text == null ? null : text.IndexOf(find, (int)Math.Clamp(start - 1, 0, text.Length), StringComparison.OrdinalIgnoreCase) + 1;

    private static string Format(object value, string format, string culture)
    {
        var provider = culture == null ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(culture);
        return value switch
        {
            null => null,
            long l => l.ToString(format, provider),
            double d => d.ToString(format, provider),
            _ => DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date.ToString(format, provider) : Convert.ToString(value, provider)
        };
    }

    /// <summary>
    /// IDENT_CURRENT: the last identity value the table gave (SQLite's sqlite_sequence), its seed 1 when it gave none
    /// since it was created or truncated, NULL for a table without identity.
    /// </summary>
    private static long? IdentCurrent(SqliteConnection connection, string name)
    {
        var parts = SplitName(name ?? string.Empty);
        var schema = parts.Length > 1 ? parts[^2] : "dbo";
        var sql = SqliteStatements.TableSql(connection, schema, parts[^1]);
        if (sql == null || !sql.Contains("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var seq = SqliteStatements.Scalar(connection, $"SELECT seq FROM \"{schema}\".sqlite_sequence WHERE name = @name COLLATE NOCASE", _ => parts[^1]);
        return seq == null ? 1 : Convert.ToInt64(seq, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// CAST, CONVERT, TRY_CAST and TRY_CONVERT to a SQL Server type, as SQLite stores the result (integer, real,
    /// text, blob). A value that does not convert fails with error 245, or is NULL for TRY_.
    /// </summary>
    internal static object ConvertValue(object value, string type, bool tryConvert)
    {
        if (value == null)
        {
            return null;
        }

        var invariant = CultureInfo.InvariantCulture;
        var (name, length) = SqlServerTypes.Parse(type);
        var text = value as string;
        try
        {
            switch (name)
            {
                case "int" or "bigint" or "smallint" or "tinyint":
                    return value is double d ? (long)Math.Truncate(d) : Convert.ToInt64(text?.Trim() ?? value, invariant);
                case "bit":
                    return text == null ? (Convert.ToDouble(value, invariant) != 0 ? 1L : 0L)
                        : bool.TryParse(text.Trim(), out var flag) ? (flag ? 1L : 0L) : (Convert.ToDouble(text, invariant) != 0 ? 1L : 0L);
                case "float" or "real" or "decimal" or "numeric" or "money" or "smallmoney":
                    return Convert.ToDouble(text?.Trim() ?? value, invariant);
                case "datetime" or "datetime2" or "smalldatetime":
                    return DateTime.Parse(Convert.ToString(value, invariant), invariant).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", invariant);
                case "date":
                    return DateTime.Parse(Convert.ToString(value, invariant), invariant).ToString("yyyy-MM-dd", invariant);
                case "uniqueidentifier":
                    return Guid.Parse(Convert.ToString(value, invariant)).ToString().ToUpperInvariant();
                case var n when SqlServerTypes.IsCharacter(n):
                    var result = value is double real ? real.ToString("G15", invariant) : Convert.ToString(value, invariant);
                    return length is > 0 && result.Length > length ? result[..length.Value] : result;
                default:
                    return value;
            }
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            return tryConvert ? null : throw new SqlException($"Conversion failed when converting the value '{value}' to data type {name}.", 245, ex);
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

        var parts = SplitName(name);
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
