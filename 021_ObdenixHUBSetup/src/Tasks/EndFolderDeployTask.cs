using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Ends the folder deploy begun by <see cref="BeginFolderDeployTask"/> for every guarded service.
/// </summary>
public class EndFolderDeployTask : ISetupTask
{
    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // Must resolve to the same folder the begin task used, or the deploy is ended against a
        // different path.
        var installPath = context.Resolve(InstallPath);

        // Names are listed by the same helper and inputs as the begin task, so every service begun
        // is also ended.
        foreach (var serviceName in ServiceStartGuard.NamesOf(context.Resolve(ServiceName), context.Resolve(AdditionalServiceName)))
        {
            ServiceStartGuard.EndDeploy(serviceName, installPath, message =>
                progress?.Report(new TaskProgress { Message = message }));
        }

        return Task.CompletedTask;
    }

    /// <summary>Must match the <see cref="BeginFolderDeployTask"/> of the same component.</summary>
    public string ServiceName { get; set; } = string.Empty;

    /// <summary>Comma or semicolon separated service names guarded in addition to <see cref="ServiceName"/>.</summary>
    public string AdditionalServiceName { get; set; } = string.Empty;

    /// <summary>
    /// Must match the InstallPath given to the begin task of the same component.
    /// </summary>
    public string InstallPath { get; set; } = string.Empty;
}
