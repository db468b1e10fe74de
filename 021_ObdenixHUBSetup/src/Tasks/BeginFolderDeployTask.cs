using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Begins the folder deploy for every guarded service. Pairs with
/// <see cref="EndFolderDeployTask"/>, which ends the deploy for the same services.
/// </summary>
public class BeginFolderDeployTask : ISetupTask
{
    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // Resolved once and shared by every service, so all names are tied to the same program
        // folder.
        var installPath = context.Resolve(InstallPath);

        // The main service first, then every additional one.
        foreach (var serviceName in ServiceStartGuard.NamesOf(context.Resolve(ServiceName), context.Resolve(AdditionalServiceName)))
        {
            // Each service gets its own begin call; messages are only reported when a progress
            // sink was supplied.
            ServiceStartGuard.BeginDeploy(serviceName, installPath, message =>
                progress?.Report(new TaskProgress { Message = message }));
        }

        // The work is synchronous, so a completed task is returned rather than awaiting anything.
        return Task.CompletedTask;
    }

    /// <summary>Name of the guarded service - normally the one the component depends on.</summary>
    public string ServiceName { get; set; } = string.Empty;

    /// <summary>Comma or semicolon separated service names guarded in addition to <see cref="ServiceName"/>.</summary>
    public string AdditionalServiceName { get; set; } = string.Empty;

    /// <summary>Program Files folder the files are copied into.</summary>
    public string InstallPath { get; set; } = string.Empty;
}
