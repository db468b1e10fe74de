using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Hands a service start back once its work is done, for every guarded service.
/// </summary>
public class ReleaseServiceStartTask : ISetupTask
{
    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // Resolved once and passed to every release so all services refer to the same folder.
        var installPath = context.Resolve(InstallPath);

        foreach (var serviceName in ServiceStartGuard.NamesOf(context.Resolve(ServiceName), context.Resolve(AdditionalServiceName)))
        {
            // Released one at a time in list order; cancellation stops before the next service.
            await ServiceStartGuard.ReleaseAsync(serviceName, installPath, message =>
                progress?.Report(new TaskProgress { Message = message }), cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>The service the component depends on - normally the same as
    /// <see cref="BeginFolderDeployTask.ServiceName"/>.</summary>
    public string ServiceName { get; set; } = string.Empty;

    /// <summary>Comma or semicolon separated service names released in addition to <see cref="ServiceName"/>.</summary>
    public string AdditionalServiceName { get; set; } = string.Empty;

    public string InstallPath { get; set; } = string.Empty;
}
