/*
 * Enables mixed-mode authentication on a named SQL Server instance. ExecuteAsync looks up the
 * instance's registry id, writes LoginMode under that id's MSSQLServer key, and restarts the
 * Windows service only when the value changed. It then polls the server over Windows
 * Authentication until the server reports that SQL logins are accepted. Verification has to come
 * after the restart, because the server property it reads reflects the running instance. Missing
 * registry entries, a service that does not reach Running in time, or a server that still reports
 * Windows-only authentication all end in an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using System.ServiceProcess;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Switches the SQL Server instance to SQL Server Authentication (mixed mode) and verifies it.
///
/// LoginMode is read once at instance startup, so after setting the value the instance has to
/// be restarted before the change takes effect.
/// </summary>
public class EnableSqlServerAuthenticationTask : ISetupTask
{
    private const string SqlServerRegRoot = @"SOFTWARE\Microsoft\Microsoft SQL Server";

    // LoginMode value for mixed mode (SQL Server and Windows Authentication).
    private const int MixedModeLoginMode = 2;

    public string InstanceName { get; set; } = "SQLEXPRESS";
    public string Server { get; set; } = string.Empty;
    public int RestartTimeoutSeconds { get; set; } = 120;
    public int VerifyAttempts { get; set; } = 20;

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var instance = context.Resolve(InstanceName);
        var server = context.Resolve(Server);

        // A blank instance name skips the whole task, verification included.
        if (string.IsNullOrWhiteSpace(instance)) return;

        var instanceId = FindInstanceId(instance);
        if (instanceId is null)
        {
            throw new InvalidOperationException(
                $"SQL Server Authentication could not be enabled: the instance '{instance}' is not " +
                $"registered under HKLM\\{SqlServerRegRoot}\\Instance Names\\SQL. The SQL Server Express " +
                $"installation did not complete.");
        }

        // For an id such as MSSQL17.SQLEXPRESS this gives HKLM\SOFTWARE\Microsoft\Microsoft SQL
        // Server\MSSQL17.SQLEXPRESS\MSSQLServer.
        var serverKey = $@"{SqlServerRegRoot}\{instanceId}\MSSQLServer";
        // The service is restarted only when the value was written, so a rerun on an instance
        // already in mixed mode leaves the service running.
        var changed = TrySetMixedMode(serverKey, progress);
        if (changed)
        {
            progress?.Report(new TaskProgress { Message = "Enabling SQL Server Authentication..." });
            RestartInstance(instance, progress);
        }

        // Runs whether or not anything changed, so an instance that was already in mixed mode is
        // still confirmed.
        await VerifyAsync(server, cancellationToken).ConfigureAwait(false);

        progress?.Report(new TaskProgress { Message = $"SQL Server Authentication is enabled on '{instance}'." });
    }

    /// <summary>Maps an instance name to its version-specific registry id, e.g. "SQLEXPRESS" -> "MSSQL17.SQLEXPRESS".</summary>
    internal static string? FindInstanceId(string instanceName)
    {
        try
        {
            using var names = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL");
            // Returns null when the key is absent or holds no string for this name; a registry
            // exception also returns null, which ExecuteAsync turns into its not-registered error.
            return names?.GetValue(instanceName) as string;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Sets LoginMode = 2 (mixed mode); returns whether it actually changed the value.</summary>
    private static bool TrySetMixedMode(string serverKey, IProgress<TaskProgress>? progress)
    {
        using var key = Registry.LocalMachine.OpenSubKey(serverKey, writable: true);
        if (key is null)
        {
            throw new InvalidOperationException($"SQL Server Authentication could not be enabled: HKLM\\{serverKey} does not exist.");
        }

        var current = key.GetValue("LoginMode");
        // Only an integer 2 counts as already set; a missing value, another number or another type
        // is overwritten.
        if (current is int mode && mode == MixedModeLoginMode)
        {
            progress?.Report(new TaskProgress { Message = "SQL Server Authentication is already enabled." });
            return false;
        }

        key.SetValue("LoginMode", MixedModeLoginMode, RegistryValueKind.DWord);
        return true;
    }

    private void RestartInstance(string instanceName, IProgress<TaskProgress>? progress)
    {
        var serviceName = ServiceNameFor(instanceName);
        // The timeout is at least 5 seconds, so 0 becomes 5s and the default stays 120s; it
        // applies separately to the stop wait and the start wait.
        var timeout = TimeSpan.FromSeconds(Math.Max(5, RestartTimeoutSeconds));

        using var service = new ServiceController(serviceName);

        try
        {
            if (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
            {
                service.Stop();
            }

            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
        }
        catch (Exception ex)
        {
            // A failed or timed-out stop is only reported, and the method still goes on to start
            // the service.
            progress?.Report(new TaskProgress { Message = $"Could not stop '{serviceName}': {ex.Message}" });
        }

        // ServiceController caches Status, so it is refreshed before deciding whether Start is
        // needed.
        service.Refresh();
        if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
        {
            service.Start();
        }

        // Throws if the service is not Running within the timeout, which fails ExecuteAsync before
        // verification.
        service.WaitForStatus(ServiceControllerStatus.Running, timeout);
    }

    /// <summary>
    /// Named instances get the MSSQL$ prefix, e.g. SQLEXPRESS -&gt; MSSQL$SQLEXPRESS; the default
    /// instance keeps its own name.
    /// </summary>
    internal static string ServiceNameFor(string instanceName) =>
        string.Equals(instanceName, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase)
            ? "MSSQLSERVER"
            : $"MSSQL${instanceName}";

    /// <summary>
    /// Connects with Windows Authentication and reads IsIntegratedSecurityOnly — the proof
    /// that the instance now also accepts SQL logins.
    /// </summary>
    private async Task VerifyAsync(string server, CancellationToken cancellationToken)
    {
        // The registry change and the restart have already happened by the time a blank server
        // skips this check.
        if (string.IsNullOrWhiteSpace(server)) return;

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
        for (var attempt = 1; attempt <= Math.Max(1, VerifyAttempts); attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await using var connection = new SqlConnection(builder.ConnectionString);
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                await using var command = new SqlCommand(
                    "SELECT CAST(SERVERPROPERTY('IsIntegratedSecurityOnly') AS INT)", connection);
                var result = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);

                // A value of 0 means SQL logins are accepted; any other number, null or DBNull
                // falls through to the throw below.
                if (result is not null && result != DBNull.Value && Convert.ToInt32(result) == 0)
                {
                    return;
                }

                // This is not a SqlException, so it is not retried and leaves the loop at once.
                throw new InvalidOperationException(
                    $"SQL Server '{server}' still reports Windows-only authentication after the setting was applied.");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (SqlException ex)
            {
                // Connection and query failures count as the instance still restarting, and the
                // one-second delay also follows the last attempt.
                last = ex;
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
            }
        }

        throw new InvalidOperationException(
            $"SQL Server Authentication was enabled on '{server}' but the instance did not come back up to confirm it. " +
            $"Underlying error: {last?.Message ?? "unknown"}");
    }
}
