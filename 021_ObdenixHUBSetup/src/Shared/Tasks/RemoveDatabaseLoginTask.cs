using Microsoft.Data.SqlClient;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Shared.Tasks;

/// <summary>
/// Removes the Hub's SQL login while the Hub is uninstalled. The Hub's user in the
/// configured catalog is removed first. Nothing is removed unless this installation
/// is proven to be the login's sole owner and the login matches the one recorded
/// for it.
/// Every failure is reported and ignored: the SQL instance may be offline, and a
/// cleanup must never abort the uninstall.
/// The connection uses the account the setup runs under via
/// <c>Integrated Security=True</c>.
/// </summary>
public class RemoveDatabaseLoginTask : ISetupTask
{
    public string AppSettingsPath { get; set; } = string.Empty;

    /// <summary>Login this installation recorded as its own. When set and different
    /// from the login in the Hub's current settings, nothing is removed.</summary>
    public string ExpectedLogin { get; set; } = string.Empty;

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var settingsPath = context.Resolve(AppSettingsPath);
        var connectionString = RemoveHubDataTask.ReadConnectionString(settingsPath);
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            progress?.Report(new TaskProgress { Message = "No Hub connection string found — skipping database-user removal." });
            return;
        }

        // These are assigned only inside the try; every catch path returns, so later code sees
        // them set.
        string server, login;
        string? database;
        try
        {
            var settingsBuilder = new SqlConnectionStringBuilder(connectionString);
            server = settingsBuilder.DataSource;
            database = settingsBuilder.InitialCatalog;
            login = settingsBuilder.UserID;
        }
        catch
        {
            progress?.Report(new TaskProgress { Message = "Hub connection string unparseable — skipping database-user removal." });
            return;
        }

        // An empty UserID means integrated authentication, where there is no SQL login of the
        // Hub's own to drop.
        if (string.IsNullOrWhiteSpace(login))
        {
            progress?.Report(new TaskProgress { Message = "The Hub connects with Windows authentication — there is no SQL login to remove." });
            return;
        }

        var expected = context.Resolve(ExpectedLogin);
        // An empty expected login skips this check and leaves the decision to the ownership proof
        // below.
        if (!string.IsNullOrWhiteSpace(expected) && !string.Equals(expected, login, StringComparison.OrdinalIgnoreCase))
        {
            progress?.Report(new TaskProgress
            {
                Message = $"Database-user removal skipped: this installation was registered as the owner of login '{expected}', but it now connects as '{login}'. Remove '{login}' by hand if that is really wanted.",
            });
            return;
        }

        // Ownership is checked against the settings folder; an empty folder from SafeDirectory
        // still goes to the check.
        if (!HubDatabaseOwnership.IsProvenSoleLoginOwner(connectionString, SafeDirectory(settingsPath)))
        {
            progress?.Report(new TaskProgress { Message = $"Database-user removal skipped: login '{login}' is (or may be) used by another Obdenix installation on this machine." });
            return;
        }

        // Remove the login's user from the configured catalog first.
        if (!string.IsNullOrWhiteSpace(database))
        {
            try
            {
                await using var conn = new SqlConnection(AdminConnection(server, database));
                await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
                await ExecAsync(conn,
                    "IF DATABASE_PRINCIPAL_ID(@login) IS NOT NULL DROP USER " + RemoveHubDataTask.Bracket(login),
                    ("@login", login), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                progress?.Report(new TaskProgress { Message = $"Database-user unmapping skipped: {ex.Message}" });
            }
        }

        // Drop the login from the instance security system.
        try
        {
            // Logins live at instance level, so this connection targets master regardless of the
            // Hub's catalog.
            await using var conn = new SqlConnection(AdminConnection(server, "master"));
            await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
            await ExecAsync(conn,
                "IF SUSER_ID(@login) IS NOT NULL DROP LOGIN " + RemoveHubDataTask.Bracket(login),
                ("@login", login), cancellationToken).ConfigureAwait(false);
            // Reported after a successful command even when the login was already absent, because
            // of the IF guard.
            progress?.Report(new TaskProgress { Message = $"Dropped database login {login}" });
        }
        catch (Exception ex)
        {
            progress?.Report(new TaskProgress { Message = $"Database-login removal skipped: {ex.Message}" });
        }
    }

    /// <summary>
    /// Folder of the settings file, or empty when the path is malformed — the
    /// cleanup is best-effort and must never throw here.
    /// </summary>
    private static string SafeDirectory(string appSettingsPath)
    {
        try { return Path.GetDirectoryName(appSettingsPath) ?? string.Empty; }
        catch { return string.Empty; }
    }

    /// <summary>
    /// Connects as the account running setup, not the Hub's login, which is the one being dropped.
    /// </summary>
    private static string AdminConnection(string server, string catalog) =>
        new SqlConnectionStringBuilder
        {
            DataSource = server,
            InitialCatalog = catalog,
            IntegratedSecurity = true,
            TrustServerCertificate = true,
        }.ConnectionString;

    private static async Task ExecAsync(SqlConnection conn, string sql, (string Name, string Value) p, CancellationToken ct)
    {
        await using var cmd = new SqlCommand(sql, conn);
        cmd.Parameters.AddWithValue(p.Name, p.Value);
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }
}
