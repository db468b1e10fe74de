using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Deletes a Windows service registration through sc.exe. A service that does not exist, or
/// is already marked for deletion, is skipped with a progress note, like the stop task does.
/// </summary>
public class RemoveServiceTask : ISetupTask
{
    public string ServiceName { get; set; } = string.Empty;

    public RemoveServiceTask() { }

    public RemoveServiceTask(string serviceName)
    {
        ServiceName = serviceName;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string serviceName = context.Resolve(ServiceName);
        progress?.Report(new TaskProgress { Message = $"Removing service: {serviceName}" });

        var (exitCode, output) = await ServiceControlCommand.RunAsync(new[] { "delete", serviceName }, cancellationToken).ConfigureAwait(false);
        if (exitCode is ServiceControlCommand.ServiceDoesNotExist or ServiceControlCommand.ServiceMarkedForDelete)
        {
            progress?.Report(new TaskProgress { Message = $"Service '{serviceName}' not found, skipping." });
            return;
        }
        if (exitCode != 0)
            throw new InvalidOperationException($"Removing service '{serviceName}' failed (exit code {exitCode}): {output}");
    }
}
