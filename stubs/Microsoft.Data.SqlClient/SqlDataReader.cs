// Stand-in for Microsoft.Data.SqlClient.SqlDataReader: reads the result sets a batch of the stand-in returned, each
// column with the .NET type SqlClient gives its SQL Server type, and describes them (GetSchemaTable) as SqlClient
// does for DataTable.Load.
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

public sealed class SqlDataReader : DbDataReader
{
    private readonly List<ResultSet> _results;
    private int _set;
    private int _row = -1;
    private bool _closed;

    internal SqlDataReader(List<ResultSet> results, int recordsAffected)
    {
        _results = results;
        RecordsAffected = recordsAffected;
    }

    private ResultSet Current => _set < _results.Count ? _results[_set] : null;

    private object[] Row => _row >= 0 && _row < (Current?.Rows.Count ?? 0) ? Current.Rows[_row] : throw new InvalidOperationException("Invalid attempt to read when no data is present.");

    public override int Depth => 0;

    public override int FieldCount => Current?.Columns.Length ?? 0;

    public override bool HasRows => Current?.Rows.Count > 0;

    public override bool IsClosed => _closed;

    public override int RecordsAffected { get; }

    public override object this[int ordinal] => GetValue(ordinal);

    public override object this[string name] => GetValue(GetOrdinal(name));

    public override bool Read() => Current != null && ++_row < Current.Rows.Count;

    public override bool NextResult()
    {
        _row = -1;
        return ++_set < _results.Count;
    }

    public override Task<bool> ReadAsync(CancellationToken cancellationToken) => Task.FromResult(Read());

    public override Task<bool> NextResultAsync(CancellationToken cancellationToken) => Task.FromResult(NextResult());

    public override object GetValue(int ordinal) => Row[ordinal];

    public override int GetValues(object[] values)
    {
        var count = Math.Min(values.Length, FieldCount);
        Array.Copy(Row, values, count);
        return count;
    }

    public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;

    public override string GetName(int ordinal) => Current.Columns[ordinal].Name;

    public override int GetOrdinal(string name)
    {
        var columns = Current?.Columns ?? [];
        var index = Array.FindIndex(columns, c => c.Name == name);
        index = index >= 0 ? index : Array.FindIndex(columns, c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        return index >= 0 ? index : throw new IndexOutOfRangeException(name);
    }

    public override Type GetFieldType(int ordinal) => Current.Columns[ordinal].ClrType;

    public override string GetDataTypeName(int ordinal) => SqlServerTypes.Parse(Current.Columns[ordinal].SqlType).Name ?? GetFieldType(ordinal).Name;

    public override T GetFieldValue<T>(int ordinal)
    {
        var value = GetValue(ordinal);
        return value is DBNull && default(T) == null ? default : (T)SqlServerTypes.ToClr(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
    }

    public override bool GetBoolean(int ordinal) => GetFieldValue<bool>(ordinal);

    public override byte GetByte(int ordinal) => GetFieldValue<byte>(ordinal);

    public override char GetChar(int ordinal) => GetString(ordinal)[0];

    public override DateTime GetDateTime(int ordinal) => GetFieldValue<DateTime>(ordinal);

    public override decimal GetDecimal(int ordinal) => GetFieldValue<decimal>(ordinal);

    public override double GetDouble(int ordinal) => GetFieldValue<double>(ordinal);

    public override float GetFloat(int ordinal) => GetFieldValue<float>(ordinal);

    public override Guid GetGuid(int ordinal) => GetFieldValue<Guid>(ordinal);

    public override short GetInt16(int ordinal) => GetFieldValue<short>(ordinal);

    public override int GetInt32(int ordinal) => GetFieldValue<int>(ordinal);

    public override long GetInt64(int ordinal) => GetFieldValue<long>(ordinal);

    public override string GetString(int ordinal) => GetFieldValue<string>(ordinal);

    public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
    {
        var bytes = GetFieldValue<byte[]>(ordinal);
        if (buffer == null)
        {
            return bytes.Length;
        }

        var count = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
        Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
        return count;
    }

    public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
    {
        var text = GetString(ordinal);
        if (buffer == null)
        {
            return text.Length;
        }

        var count = (int)Math.Max(0, Math.Min(length, text.Length - dataOffset));
        text.CopyTo((int)dataOffset, buffer, bufferOffset, count);
        return count;
    }

    public override IEnumerator GetEnumerator() => new DbEnumerator(this);

    /// <summary>The columns as SqlClient describes them; an identity column is read-only and auto-incremented.</summary>
    public override DataTable GetSchemaTable()
    {
        var table = new DataTable("SchemaTable");
        foreach (var (name, type) in new[]
                 {
                     ("ColumnName", typeof(string)), ("ColumnOrdinal", typeof(int)), ("ColumnSize", typeof(int)), ("DataType", typeof(Type)),
                     ("DataTypeName", typeof(string)), ("AllowDBNull", typeof(bool)), ("IsKey", typeof(bool)), ("IsUnique", typeof(bool)),
                     ("IsAutoIncrement", typeof(bool)), ("IsReadOnly", typeof(bool)), ("IsLong", typeof(bool)), ("BaseSchemaName", typeof(string)),
                     ("BaseTableName", typeof(string)), ("BaseColumnName", typeof(string))
                 })
        {
            table.Columns.Add(name, type);
        }

        for (var i = 0; i < FieldCount; i++)
        {
            var column = Current.Columns[i];
            var length = SqlServerTypes.Parse(column.SqlType).Length;
            table.Rows.Add(column.Name, i, length is > 0 ? length : -1, column.ClrType, GetDataTypeName(i), column.AllowDBNull, false, false,
                column.IsIdentity, column.IsIdentity, length == -1, column.BaseSchema, column.BaseTable, column.BaseColumn);
        }

        return table;
    }

    public override void Close() => _closed = true;
}
