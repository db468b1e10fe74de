using System.Data.Common;
using Microsoft.Data.SqlClient;
using Serilog;

namespace Obdenix.HUB.Web.Common.Hosting;

/// <summary>
/// Holds a host's start until its database answers, so that a database which starts later than the
/// host (as after a reboot) does not fail the start.
/// </summary>
public static class StartupDatabaseGate
{
    private const int Attempts = 6;
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Returns once a connection opens, or at once when no connection string is set. After the
    /// last failed attempt the database error is thrown; a stop request throws
    /// <see cref="OperationCanceledException"/>.
    /// </summary>
    public static async Task EnsureAvailableAsync(StartupConfiguration startupConfiguration, string databaseDescription, CancellationToken cancellationToken)
    {
        var connectionString = startupConfiguration.DatabaseConnectionString;
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return;
        }

        for (var attempt = 1; ; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await OpenAsync(connectionString, cancellationToken);
                if (attempt > 1)
                {
                    Log.Information("{Database} is reachable now.", databaseDescription);
                }
                return;
            }
            catch (DbException ex) when (attempt < Attempts)
            {
                Log.Warning("{Database} is not reachable yet (attempt {Attempt} of {Attempts}): {Reason}", databaseDescription, attempt, Attempts, ex.Message);
            }

            await Task.Delay(RetryDelay, cancellationToken);
        }
    }

    /// <summary>
    /// When the database could not be reached (a database error stands in the exception's chain),
    /// a probe that tells whether it answers again; for any other failure null.
    /// </summary>
    public static Func<CancellationToken, Task<bool>> RecoveryProbeFor(StartupConfiguration startupConfiguration, string databaseDescription, Exception exception)
    {
        var connectionString = startupConfiguration.DatabaseConnectionString;
        if (string.IsNullOrWhiteSpace(connectionString) || !IsDatabaseFailure(exception))
        {
            return null;
        }

        return async cancellationToken =>
        {
            try
            {
                await OpenAsync(connectionString, cancellationToken);
                Log.Information("{Database} is reachable again.", databaseDescription);
                return true;
            }
            catch (DbException)
            {
                return false;
            }
        };
    }

    private static bool IsDatabaseFailure(Exception exception)
    {
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (current is DbException)
            {
                return true;
            }
        }

        return false;
    }

    private static async Task OpenAsync(string connectionString, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
    }
}
