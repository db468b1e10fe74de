// Stand-in for Microsoft.Data.SqlClient.SqlConnection: opens the SQLite file the connection string names through
// Microsoft.Data.Sqlite (see SqlServerStandIn) and keeps the session's @@TRANCOUNT. As SQL Server ends a session, a
// close rolls back a transaction a batch left open and drops the session's #temp tables.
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

    /// <summary>@@TRANCOUNT: the transactions BEGIN TRANSACTION and BeginTransaction opened and not yet ended.</summary>
    internal int TranCount { get; set; }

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

    public override void Close()
    {
        if (Inner.State == ConnectionState.Open)
        {
            try
            {
                if (SQLitePCL.raw.sqlite3_get_autocommit(Inner.Handle) == 0)
                {
                    SqliteStatements.Execute(Inner, "ROLLBACK");
                }

                var temporary = SqliteStatements.Run(Inner, "SELECT name FROM temp.sqlite_master WHERE type = 'table' AND name LIKE '#%'", _ => null).Rows;
                foreach (var row in temporary.Rows)
                {
                    SqliteStatements.Execute(Inner, "DROP TABLE temp." + TSqlTranslator.Quote((string)row[0]));
                }
            }
            catch (SqlException)
            {
                // The session ends all the same.
            }
        }

        TranCount = 0;
        Inner.Close();
    }

    public new SqlTransaction BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified);

    public new SqlTransaction BeginTransaction(IsolationLevel isolationLevel)
    {
        var transaction = new SqlTransaction(this, Inner.BeginTransaction(isolationLevel));
        TranCount++;
        return transaction;
    }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);

    public new SqlCommand CreateCommand() => new() { Connection = this };

    protected override DbCommand CreateDbCommand() => CreateCommand();

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Close();
            Inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
