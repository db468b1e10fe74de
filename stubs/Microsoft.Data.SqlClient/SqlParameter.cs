// Stand-in for Microsoft.Data.SqlClient.SqlParameter and SqlParameterCollection: the parameters the HUB adds, the
// first variables of the command's batch (see TSqlBatch).
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

public sealed class SqlParameter : DbParameter
{
    public SqlParameter()
    {
    }

    public SqlParameter(string parameterName, object value)
    {
        ParameterName = parameterName;
        Value = value;
    }

    public SqlParameter(string parameterName, SqlDbType dbType)
    {
        ParameterName = parameterName;
        SqlDbType = dbType;
    }

    public SqlParameter(string parameterName, SqlDbType dbType, int size)
        : this(parameterName, dbType)
    {
        Size = size;
    }

    public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;

    public override DbType DbType { get; set; } = DbType.String;

    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

    public override bool IsNullable { get; set; }

    public override string ParameterName { get; set; } = string.Empty;

    public override string SourceColumn { get; set; } = string.Empty;

    public override bool SourceColumnNullMapping { get; set; }

    public override object Value { get; set; }

    public override int Size { get; set; }

    public override void ResetDbType() => DbType = DbType.String;
}

public sealed class SqlParameterCollection : DbParameterCollection
{
    private readonly List<SqlParameter> _items = [];

    public override int Count => _items.Count;

    public override object SyncRoot => ((ICollection)_items).SyncRoot;

    public SqlParameter Add(SqlParameter value)
    {
        _items.Add(value);
        return value;
    }

    public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));

    public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size) => Add(new SqlParameter(parameterName, sqlDbType, size));

    public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));

    public override int Add(object value)
    {
        _items.Add((SqlParameter)value);
        return _items.Count - 1;
    }

    public override void AddRange(Array values)
    {
        foreach (SqlParameter value in values)
        {
            _items.Add(value);
        }
    }

    public override void Clear() => _items.Clear();

    public override bool Contains(object value) => _items.Contains(value as SqlParameter);

    public override bool Contains(string value) => IndexOf(value) >= 0;

    public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

    public override IEnumerator GetEnumerator() => _items.GetEnumerator();

    public override int IndexOf(object value) => _items.IndexOf(value as SqlParameter);

    public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);

    public override void Insert(int index, object value) => _items.Insert(index, (SqlParameter)value);

    public override void Remove(object value) => _items.Remove(value as SqlParameter);

    public override void RemoveAt(int index) => _items.RemoveAt(index);

    public override void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));

    protected override DbParameter GetParameter(int index) => _items[index];

    protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];

    protected override void SetParameter(int index, DbParameter value) => _items[index] = (SqlParameter)value;

    protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (SqlParameter)value;
}
