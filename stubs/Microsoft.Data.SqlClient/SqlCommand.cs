// Stand-in for Microsoft.Data.SqlClient.SqlCommand: runs the command text on the stand-in's SQLite connection as
// it is given (schema-qualified names resolve, see SqlServerStandIn). T-SQL that SQLite does not take (TOP, NOLOCK,
// stored procedures, BEGIN TRY, DECLARE, ...) is not rewritten: SQLite refuses it and the caller gets a SqlException.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Microsoft.Data.SqlClient;

public sealed class SqlCommand : DbCommand
{
    private readonly SqliteCommand _inner = new();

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

    public override void Cancel() => _inner.Cancel();

    public override void Prepare()
    {
    }

    protected override DbParameter CreateDbParameter() => new SqlParameter();

    public override int ExecuteNonQuery() => Run(() => Bind().ExecuteNonQuery());

    public override object ExecuteScalar() => Run(() => Bind().ExecuteScalar());

    public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

    public new SqlDataReader ExecuteReader(CommandBehavior behavior) => Run(() => new SqlDataReader(Bind().ExecuteReader(behavior)));

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

    public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => RunAsync(() => Bind().ExecuteNonQueryAsync(cancellationToken));

    public override Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) => RunAsync(() => Bind().ExecuteScalarAsync(cancellationToken));

    public new Task<SqlDataReader> ExecuteReaderAsync() => ExecuteReaderAsync(CommandBehavior.Default, CancellationToken.None);

    public new Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => ExecuteReaderAsync(CommandBehavior.Default, cancellationToken);

    public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior) => ExecuteReaderAsync(behavior, CancellationToken.None);

    public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        => RunAsync(async () => new SqlDataReader(await Bind().ExecuteReaderAsync(behavior, cancellationToken)));

    protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        => await ExecuteReaderAsync(behavior, cancellationToken);

    private SqliteCommand Bind()
    {
        _inner.Connection = Connection?.Inner;
        _inner.Transaction = Transaction?.Inner;
        _inner.CommandText = CommandText;
        _inner.CommandTimeout = CommandTimeout;
        _inner.Parameters.Clear();
        foreach (SqlParameter parameter in Parameters)
        {
            _inner.Parameters.Add(parameter.ToSqlite());
        }

        return _inner;
    }

    private static T Run<T>(Func<T> action)
    {
        try
        {
            return action();
        }
        catch (SqliteException ex)
        {
            throw new SqlException(ex);
        }
    }

    private static async Task<T> RunAsync<T>(Func<Task<T>> action)
    {
        try
        {
            return await action();
        }
        catch (SqliteException ex)
        {
            throw new SqlException(ex);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _inner.Dispose();
        }

        base.Dispose(disposing);
    }
}
