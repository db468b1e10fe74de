// Stand-in for Microsoft.Data.SqlClient.SqlException: a SQLite error raised through the SqlClient stand-in, with
// the SQL Server error number and severity the HUB checks where SQLite reports the same fault.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlException : DbException
{
    internal SqlException(SqliteException inner)
        : base(inner.Message, inner)
    {
        Number = inner.Message.Contains("no such table") ? 208
            : inner.Message.Contains("no such column") ? 207
            : inner.SqliteErrorCode is 5 or 6 ? -2
            : inner.SqliteExtendedErrorCode;

        // SQLITE_CANTOPEN (14): the database file cannot be reached, as a broken connection is on SQL Server.
        Class = (byte)(inner.SqliteErrorCode == 14 ? 20 : 16);
    }

    /// <summary>208 invalid object name, 207 invalid column name, -2 timeout (busy or locked); else SQLite's code.</summary>
    public int Number { get; }

    /// <summary>The severity: 20 when the database file cannot be opened, else 16 (a statement failed).</summary>
    public byte Class { get; }

    public override int ErrorCode => Number;
}
