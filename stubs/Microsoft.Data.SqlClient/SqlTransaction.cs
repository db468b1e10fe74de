// Stand-in for Microsoft.Data.SqlClient.SqlTransaction: a SQLite transaction on the stand-in connection.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlTransaction : DbTransaction
{
    private readonly SqlConnection _connection;

    internal SqlTransaction(SqlConnection connection, SqliteTransaction inner)
    {
        _connection = connection;
        Inner = inner;
    }

    internal SqliteTransaction Inner { get; }

    public new SqlConnection Connection => _connection;

    protected override DbConnection DbConnection => _connection;

    public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

    public override void Commit()
    {
        try
        {
            Inner.Commit();
            _connection.TranCount = 0;
        }
        catch (SqliteException ex)
        {
            throw new SqlException(ex);
        }
    }

    public override void Rollback()
    {
        Inner.Rollback();
        _connection.TranCount = 0;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
