using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Registers a Windows service through sc.exe. A service that already exists is reconfigured
/// with the same settings instead. Its reverse stops the service, then removes it.
/// </summary>
public class InstallServiceTask : ISetupTask, IReversibleTask
{
    public string ServiceName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string BinaryPath { get; set; } = string.Empty;
    public ServiceStartType StartType { get; set; } = ServiceStartType.Auto;
    public string? Account { get; set; }
    public string? Password { get; set; }

    public InstallServiceTask() { }

    public InstallServiceTask(string serviceName, string displayName, string binaryPath, ServiceStartType startType = ServiceStartType.Auto, string? account = null, string? password = null)
    {
        ServiceName = serviceName;
        DisplayName = displayName;
        BinaryPath = binaryPath;
        StartType = startType;
        Account = account;
        Password = password;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string serviceName = context.Resolve(ServiceName);
        progress?.Report(new TaskProgress { Message = $"Installing service: {serviceName}" });

        var settings = new List<string>
        {
            // The path is quoted so a path with spaces is not split by the service manager.
            "binPath=", $"\"{context.Resolve(BinaryPath)}\"",
            "DisplayName=", context.Resolve(DisplayName),
            "start=", StartType switch
            {
                ServiceStartType.Delayed => "delayed-auto",
                ServiceStartType.Manual => "demand",
                ServiceStartType.Disabled => "disabled",
                _ => "auto"
            }
        };
        if (!string.IsNullOrEmpty(Account))
        {
            settings.AddRange(new[] { "obj=", context.Resolve(Account) });
            if (Password != null)
                settings.AddRange(new[] { "password=", context.Resolve(Password) });
        }

        var (exitCode, output) = await ServiceControlCommand.RunAsync(new[] { "create", serviceName }.Concat(settings), cancellationToken).ConfigureAwait(false);
        if (exitCode == ServiceControlCommand.ServiceExists)
            (exitCode, output) = await ServiceControlCommand.RunAsync(new[] { "config", serviceName }.Concat(settings), cancellationToken).ConfigureAwait(false);

        if (exitCode != 0)
            throw new InvalidOperationException($"Installing service '{serviceName}' failed (exit code {exitCode}): {output}");
    }

    /// <summary>A service still running at uninstall holds its files, so it is stopped before it is removed.</summary>
    public ISetupTask CreateReverseTask(ITaskContext context)
        => new ControlFlow.CompositeTask(new StopServiceTask(ServiceName), new RemoveServiceTask(ServiceName));
}
