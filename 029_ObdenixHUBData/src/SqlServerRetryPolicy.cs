using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Obdenix.HUB.Data;

/// <summary>
/// The one retry policy every HUB database context uses: transient SQL Server errors (a failover, a
/// dropped connection, a deadlock) are retried with growing delays. Work that opens its own
/// transaction therefore runs through the context's execution strategy.
/// </summary>
public static class SqlServerRetryPolicy
{
    public const int MaxRetryCount = 5;

    public static readonly TimeSpan MaxRetryDelay = TimeSpan.FromSeconds(10);

    public static void Configure(SqlServerDbContextOptionsBuilder options)
    {
        options.EnableRetryOnFailure(MaxRetryCount, MaxRetryDelay, null);
    }
}
