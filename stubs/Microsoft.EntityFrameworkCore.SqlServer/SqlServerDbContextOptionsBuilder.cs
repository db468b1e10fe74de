// Stand-in for the EF Core SQL Server provider's SqlServerDbContextOptionsBuilder: the retry option the HUB sets,
// handed on to the SQLite provider as an execution strategy that retries when the database file is busy or locked.
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Storage;

namespace Microsoft.EntityFrameworkCore.Infrastructure;

public class SqlServerDbContextOptionsBuilder
{
    private readonly SqliteDbContextOptionsBuilder _sqlite;

    public SqlServerDbContextOptionsBuilder(SqliteDbContextOptionsBuilder sqlite)
    {
        _sqlite = sqlite;
    }

    public virtual SqlServerDbContextOptionsBuilder EnableRetryOnFailure(int maxRetryCount, TimeSpan maxRetryDelay, IEnumerable<int> errorNumbersToAdd)
    {
        _sqlite.ExecutionStrategy(dependencies => new SqliteRetryingExecutionStrategy(dependencies, maxRetryCount, maxRetryDelay));
        return this;
    }

    private sealed class SqliteRetryingExecutionStrategy(ExecutionStrategyDependencies dependencies, int maxRetryCount, TimeSpan maxRetryDelay)
        : ExecutionStrategy(dependencies, maxRetryCount, maxRetryDelay)
    {
        // SQLITE_BUSY (5) and SQLITE_LOCKED (6): another connection holds the file.
        protected override bool ShouldRetryOn(Exception exception) => exception is SqliteException { SqliteErrorCode: 5 or 6 };
    }
}
