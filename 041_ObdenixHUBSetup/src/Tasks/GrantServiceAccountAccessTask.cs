using Obdenix.HUB.Setup.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Makes the account the Hub's Windows services run as a db_owner user of the database the
/// connection string names, through <see cref="DatabaseService.GrantServiceAccountAccessAsync"/>.
/// </summary>
public class GrantServiceAccountAccessTask : ISetupTask
{
    public string ConnectionString { get; set; } = string.Empty;

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        progress?.Report(new TaskProgress { Message = $"Granting {DatabaseService.ServiceAccountName} access to the Hub database" });
        await DatabaseService.GrantServiceAccountAccessAsync(ConnectionString, cancellationToken).ConfigureAwait(false);
    }
}
