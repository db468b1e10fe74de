/*
 * Polls a SQL Server instance over Windows Authentication until a connection to master opens. It
 * tries up to MaxAttempts times with DelaySeconds between tries, and if none succeeds it throws,
 * carrying the last connection error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Waits until the just-installed SQL Server instance actually accepts connections.
/// </summary>
public class EnsureSqlInstanceReadyTask : ISetupTask
{
    public string Server { get; set; } = string.Empty;
    public int MaxAttempts { get; set; } = 15;
    public int DelaySeconds { get; set; } = 2;

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var server = context.Resolve(Server);

        if (string.IsNullOrWhiteSpace(server))
        {
            return;
        }

        // Pooling is off so that each attempt opens a fresh physical connection, and each open is
        // bounded at 5 seconds; with the defaults the worst case is about 15×5s + 14×2s ≈ 103s.
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = server,
            InitialCatalog = "master",
            IntegratedSecurity = true,
            TrustServerCertificate = true,
            ConnectTimeout = 5,
            Pooling = false,
        };

        Exception? last = null;

        // A MaxAttempts of 0 or less skips the loop, and the method throws with "unknown" as the
        // underlying error.
        for (var attempt = 1; attempt <= MaxAttempts; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await using var connection = new SqlConnection(builder.ConnectionString);
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                progress?.Report(new TaskProgress { Message = $"SQL Server instance '{server}' is ready." });
                return;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                last = ex;
                progress?.Report(new TaskProgress { Message = $"Waiting for SQL Server instance '{server}' to come up ({attempt}/{MaxAttempts})..." });

                // There is no delay after the final attempt, because the throw follows
                // immediately.
                if (attempt < MaxAttempts)
                {
                    await Task.Delay(TimeSpan.FromSeconds(DelaySeconds), cancellationToken).ConfigureAwait(false);
                }
            }
        }

        throw new InvalidOperationException(
            $"SQL Server Express was installed but the instance '{server}' is not reachable. " +
            $"The SQL Server Express setup most likely failed — check its log at '%ProgramFiles%\\Microsoft SQL Server\\150\\Setup Bootstrap\\Log\\Summary.txt'. " +
            $"A previous, broken SQL Server installation on this machine can block a fresh install (SQL setup error 0x84B40002, \"the feature was never successfully configured\") " +
            $"and must be removed before retrying. Underlying error: {last?.Message ?? "unknown"}");
    }
}
