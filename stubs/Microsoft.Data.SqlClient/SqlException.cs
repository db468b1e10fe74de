// Stand-in for Microsoft.Data.SqlClient.SqlException: an error of the stand-in's SQL Server (a SQLite error, a THROW or
// RAISERROR of the batch, T-SQL the stand-in does not run), with the SQL Server error number and severity the HUB
// checks where SQLite reports the same fault.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlException : DbException
{
    internal SqlException(SqliteException inner)
        : this(inner.SqliteErrorCode, inner.SqliteExtendedErrorCode, inner.Message, inner)
    {
    }

    internal SqlException(int sqliteCode, int sqliteExtendedCode, string message, Exception inner = null)
        : base(ServerMessage(message), inner)
    {
        Number = message.Contains("no such table") ? 208
            : message.Contains("no such column") ? 207
            : message.Contains("no such function") ? 195
            : message.Contains("syntax error") ? 102
            : message.Contains("already exists") ? 2714
            : message.Contains("CHECK constraint failed: sqlserver_length") ? 2628
            : sqliteExtendedCode is 275 or 787 ? 547
            : sqliteExtendedCode == 1299 ? 515
            : sqliteExtendedCode == 1555 ? 2627
            : sqliteExtendedCode == 2067 ? 2601
            : sqliteCode is 5 or 6 ? -2
            : sqliteExtendedCode;

        // SQLITE_CANTOPEN (14): the database file cannot be reached, as a broken connection is on SQL Server.
        Class = (byte)(sqliteCode == 14 ? 20 : 16);
    }

    internal SqlException(string message, int number, Exception inner = null, byte severity = 16, byte state = 1)
        : base(message, inner)
    {
        Number = number;
        Class = severity;
        State = state;
    }

    /// <summary>
    /// 208 invalid object name, 207 invalid column name, 2628 a string too long for its column, 547 a check or foreign
    /// key, 515 a NULL into a NOT NULL column, 2627 a duplicate primary key, 2601 a duplicate in a unique index, -2
    /// timeout (busy or locked); else SQLite's code.
    /// </summary>
    public int Number { get; }

    /// <summary>The severity: 20 when the database file cannot be opened, else 16 (a statement failed).</summary>
    public byte Class { get; }

    public byte State { get; } = 1;

    public override int ErrorCode => Number;

    /// <summary>SQL Server's words for the errors SQLite names differently.</summary>
    private static string ServerMessage(string message)
    {
        var length = System.Text.RegularExpressions.Regex.Match(message, "CHECK constraint failed: sqlserver_length (.*?)'?\\.?$");
        return length.Success ? $"String or binary data would be truncated in column '{length.Groups[1].Value}'." : message;
    }
}
