// Stand-in for Microsoft.Data.SqlClient.SqlConnection: opens the SQLite file the connection string names through
// Microsoft.Data.Sqlite (see SqlServerStandIn).
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlConnection : DbConnection
{
    private string _connectionString = string.Empty;

    public SqlConnection()
    {
    }

    public SqlConnection(string connectionString)
    {
        ConnectionString = connectionString;
    }

    internal SqliteConnection Inner { get; } = new();

    public override string ConnectionString
    {
        get => _connectionString;
        set
        {
            _connectionString = value ?? string.Empty;
            Inner.ConnectionString = SqlServerStandIn.ToSqliteConnectionString(_connectionString);
        }
    }

    public override string Database => Inner.Database;

    public override string DataSource => Inner.DataSource;

    public override string ServerVersion => Inner.ServerVersion;

    public override ConnectionState State => Inner.State;

    public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

    public override void Open()
    {
        try
        {
            Inner.Open();
            SqlServerStandIn.PrepareConnection(Inner);
        }
        catch (SqliteException ex)
        {
            throw new SqlException(ex);
        }
    }

    public override async Task OpenAsync(CancellationToken cancellationToken)
    {
        try
        {
            await Inner.OpenAsync(cancellationToken);
            SqlServerStandIn.PrepareConnection(Inner);
        }
        catch (SqliteException ex)
        {
            throw new SqlException(ex);
        }
    }

    public override void Close() => Inner.Close();

    public new SqlTransaction BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified);

    public new SqlTransaction BeginTransaction(IsolationLevel isolationLevel) => new(this, Inner.BeginTransaction(isolationLevel));

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);

    public new SqlCommand CreateCommand() => new() { Connection = this };

    protected override DbCommand CreateDbCommand() => CreateCommand();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
