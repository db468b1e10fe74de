// Stand-in for SQL Server's execution of one statement: the SQLite statement a T-SQL statement becomes runs on the
// connection's SQLite handle, its parameters bound by name from the batch's variables, and its rows are read with
// the SQL Server types of their columns (see SqlServerTypes), as SqlClient's reader gives them.
using System.Globalization;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Microsoft.Data.SqlClient;

/// <summary>A column of a result set: its name, SQL Server type and, for a table's column, where it comes from.</summary>
internal sealed class ResultColumn
{
    internal string Name;
    internal string SqlType;
    internal Type ClrType;
    internal bool AllowDBNull = true;
    internal bool IsIdentity;
    internal string BaseSchema;
    internal string BaseTable;
    internal string BaseColumn;
}

/// <summary>The rows one statement of a batch returns.</summary>
internal sealed class ResultSet
{
    internal ResultColumn[] Columns;
    internal readonly List<object[]> Rows = [];
}

internal static class SqliteStatements
{
    /// <summary>
    /// Runs one SQLite statement. Returns the rows it yields (null for a statement without result columns) and the
    /// rows it changed. <paramref name="types"/> gives the SQL Server type of result columns whose type the
    /// statement's own text tells (a variable, COUNT, CAST); a table's column has the type it was created with.
    /// </summary>
    internal static (ResultSet Rows, int Changes) Run(SqliteConnection connection, string sql, Func<string, object> parameter, IReadOnlyList<string> types = null)
    {
        var db = connection.Handle;
        Check(db, raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt, out string tail), stmt);
        using (stmt)
        {
            if (stmt.IsInvalid)
            {
                return (null, 0);
            }

            for (var i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
            {
                var name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                Bind(stmt, i, parameter(name));
            }

            var count = raw.sqlite3_column_count(stmt);
            var set = count == 0 ? null : new ResultSet { Columns = new ResultColumn[count] };
            for (var i = 0; i < count; i++)
            {
                set.Columns[i] = new ResultColumn
                {
                    Name = raw.sqlite3_column_name(stmt, i).utf8_to_string(),
                    SqlType = (types != null && i < types.Count ? types[i] : null) ?? raw.sqlite3_column_decltype(stmt, i).utf8_to_string(),
                    BaseSchema = raw.sqlite3_column_database_name(stmt, i).utf8_to_string(),
                    BaseTable = raw.sqlite3_column_table_name(stmt, i).utf8_to_string(),
                    BaseColumn = raw.sqlite3_column_origin_name(stmt, i).utf8_to_string(),
                };
            }

            int rc;
            while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
            {
                var row = new object[count];
                for (var i = 0; i < count; i++)
                {
                    row[i] = raw.sqlite3_column_type(stmt, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, i).ToArray(),
                        _ => DBNull.Value
                    };
                }

                set?.Rows.Add(row);
            }

            Check(db, rc, null);
            var changes = raw.sqlite3_changes(db);
            if (set != null)
            {
                Describe(connection, set);
            }

            return (set, changes);
        }
    }

    /// <summary>The value of a single-column, single-row query, null without a row.</summary>
    internal static object Scalar(SqliteConnection connection, string sql, Func<string, object> parameter)
    {
        var (set, _) = Run(connection, sql, parameter);
        return set == null || set.Rows.Count == 0 ? null : set.Rows[0][0];
    }

    internal static void Execute(SqliteConnection connection, string sql) => Run(connection, sql, _ => null);

    /// <summary>Each column's SQL Server type and, for a table's column, whether it takes NULL or is an identity.</summary>
    private static void Describe(SqliteConnection connection, ResultSet set)
    {
        foreach (var column in set.Columns)
        {
            if (column.BaseTable != null && column.BaseColumn != null)
            {
                if (raw.sqlite3_table_column_metadata(connection.Handle, column.BaseSchema, column.BaseTable, column.BaseColumn,
                        out string _, out string _, out var notNull, out var primaryKey, out var autoIncrement) == raw.SQLITE_OK)
                {
                    column.AllowDBNull = notNull == 0 && primaryKey == 0;
                    column.IsIdentity = autoIncrement != 0;
                }

                if (column.IsIdentity && column.SqlType != null && column.SqlType.Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
                {
                    column.SqlType = SqlServerTypes.IdentityType(TableSql(connection, column.BaseSchema, column.BaseTable), column.BaseColumn) ?? "int";
                }
            }

            column.ClrType = SqlServerTypes.ClrType(column.SqlType);
            if (column.ClrType == null)
            {
                var sample = set.Rows.Select(r => r[Array.IndexOf(set.Columns, column)]).FirstOrDefault(v => v is not DBNull);
                column.ClrType = sample?.GetType() ?? typeof(object);
            }

            var index = Array.IndexOf(set.Columns, column);
            foreach (var row in set.Rows)
            {
                row[index] = SqlServerTypes.ToClr(row[index], column.ClrType);
            }
        }
    }

    /// <summary>The CREATE TABLE text of a table in one of the schemas.</summary>
    internal static string TableSql(SqliteConnection connection, string schema, string table)
        => Scalar(connection, $"SELECT sql FROM \"{schema}\".sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE", _ => table) as string;

    private static void Bind(sqlite3_stmt stmt, int index, object value)
    {
        var invariant = CultureInfo.InvariantCulture;
        var rc = value switch
        {
            null or DBNull => raw.sqlite3_bind_null(stmt, index),
            string s => raw.sqlite3_bind_text(stmt, index, s),
            bool b => raw.sqlite3_bind_int64(stmt, index, b ? 1 : 0),
            byte or sbyte or short or ushort or int or uint or long or Enum => raw.sqlite3_bind_int64(stmt, index, Convert.ToInt64(value, invariant)),
            ulong u => raw.sqlite3_bind_int64(stmt, index, (long)u),
            float or double or decimal => raw.sqlite3_bind_double(stmt, index, Convert.ToDouble(value, invariant)),
            DateTime d => raw.sqlite3_bind_text(stmt, index, d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", invariant)),
            DateTimeOffset o => raw.sqlite3_bind_text(stmt, index, o.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", invariant)),
            TimeSpan t => raw.sqlite3_bind_text(stmt, index, t.ToString("c", invariant)),
            Guid g => raw.sqlite3_bind_text(stmt, index, g.ToString().ToUpperInvariant()),
            byte[] bytes => raw.sqlite3_bind_blob(stmt, index, bytes),
            _ => raw.sqlite3_bind_text(stmt, index, Convert.ToString(value, invariant))
        };
        if (rc != raw.SQLITE_OK)
        {
            throw new SqlException($"The parameter {index} cannot take the value {value}.", 8023);
        }
    }

    private static void Check(sqlite3 db, int rc, sqlite3_stmt stmt)
    {
        if (rc is raw.SQLITE_OK or raw.SQLITE_DONE or raw.SQLITE_ROW)
        {
            return;
        }

        var message = $"SQLite Error {rc}: '{raw.sqlite3_errmsg(db).utf8_to_string()}'.";
        var extended = raw.sqlite3_extended_errcode(db);
        stmt?.Dispose();
        throw new SqlException(rc & 0xff, extended, message);
    }
}
