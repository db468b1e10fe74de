using Obdenix.HUB.Setup.Shared.Services;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Run before a component's files are written into the program folder.
///
/// Refuses to continue when the program files of a guarded service are incomplete. The
/// resulting error names the folder and the component to select when running setup again.
/// </summary>
public class RequireCompleteProgramFilesTask : ISetupTask
{
    /// <summary>
    /// Throwing here stops setup before any file is written into the program folder.
    /// </summary>
    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // Every guarded service is checked.
        foreach (var serviceName in ServiceStartGuard.NamesOf(context.Resolve(ServiceName), context.Resolve(AdditionalServiceName)))
        {
            // A non-null result identifies where the incomplete files are; the first incomplete
            // service ends the check.
            var heldBy = ServiceStartGuard.FindIncomplete(serviceName);
            if (heldBy != null)
            {
                // The message names the folder and the component so the operator can rerun setup
                // with it selected.
                throw new InvalidOperationException(
                    $"The program files in \"{heldBy.ProgramFolder}\" are incomplete. Run setup again with {ComponentName} selected.");
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>The service the component depends on - normally the same as
    /// <see cref="BeginFolderDeployTask.ServiceName"/>.</summary>
    public string ServiceName { get; set; } = string.Empty;

    /// <summary>Comma or semicolon separated service names checked in addition to <see cref="ServiceName"/>.</summary>
    public string AdditionalServiceName { get; set; } = string.Empty;

    /// <summary>Named in the error so the operator knows what to select.</summary>
    public string ComponentName { get; set; } = string.Empty;
}
