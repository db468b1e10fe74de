// Stand-in for Microsoft.Data.SqlClient.SqlCommand: runs its T-SQL batch, or the stored procedure it names, with its
// parameters on the stand-in's SQLite connection as SQL Server runs it (see TSqlBatch).
using System.Data;
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

public sealed class SqlCommand : DbCommand
{
    public SqlCommand()
    {
    }

    public SqlCommand(string cmdText)
    {
        CommandText = cmdText;
    }

    public SqlCommand(string cmdText, SqlConnection connection)
        : this(cmdText)
    {
        Connection = connection;
    }

    public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction)
        : this(cmdText, connection)
    {
        Transaction = transaction;
    }

    public override string CommandText { get; set; } = string.Empty;

    public override int CommandTimeout { get; set; } = 30;

    public override CommandType CommandType { get; set; } = CommandType.Text;

    public override bool DesignTimeVisible { get; set; }

    public override UpdateRowSource UpdatedRowSource { get; set; }

    public new SqlConnection Connection { get; set; }

    protected override DbConnection DbConnection
    {
        get => Connection;
        set => Connection = (SqlConnection)value;
    }

    public new SqlTransaction Transaction { get; set; }

    protected override DbTransaction DbTransaction
    {
        get => Transaction;
        set => Transaction = (SqlTransaction)value;
    }

    public new SqlParameterCollection Parameters { get; } = new();

    protected override DbParameterCollection DbParameterCollection => Parameters;

    public override void Cancel()
    {
    }

    public override void Prepare()
    {
    }

    protected override DbParameter CreateDbParameter() => new SqlParameter();

    public override int ExecuteNonQuery() => Execute().RecordsAffected;

    /// <summary>The first column of the first row of the first result set; null without one.</summary>
    public override object ExecuteScalar()
    {
        var results = Execute().Results;
        return results.Count == 0 || results[0].Rows.Count == 0 ? null : results[0].Rows[0][0];
    }

    public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

    public new SqlDataReader ExecuteReader(CommandBehavior behavior)
    {
        var (results, recordsAffected) = Execute();
        return new SqlDataReader(results, recordsAffected);
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

    public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => Task.FromResult(ExecuteNonQuery());

    public override Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) => Task.FromResult(ExecuteScalar());

    public new Task<SqlDataReader> ExecuteReaderAsync() => ExecuteReaderAsync(CommandBehavior.Default, CancellationToken.None);

    public new Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => ExecuteReaderAsync(CommandBehavior.Default, cancellationToken);

    public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior) => ExecuteReaderAsync(behavior, CancellationToken.None);

    public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken) => Task.FromResult(ExecuteReader(behavior));

    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        => await ExecuteReaderAsync(behavior, cancellationToken);

    private (List<ResultSet> Results, int RecordsAffected) Execute()
    {
        try
        {
            return TSqlBatch.Execute(Connection, CommandText, CommandType, Parameters, CommandTimeout);
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex)
        {
            throw new SqlException(ex);
        }
    }
}
