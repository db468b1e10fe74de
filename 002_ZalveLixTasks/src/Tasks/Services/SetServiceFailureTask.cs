using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Sets what the service manager does after the first, second and later failures of a
/// service (sc.exe failure). The reset period is in days, the delays in seconds.
/// </summary>
public class SetServiceFailureTask : ISetupTask
{
    public string ServiceName { get; set; } = string.Empty;
    public int ResetPeriod { get; set; }
    public ServiceFailureAction Action1 { get; set; } = ServiceFailureAction.Restart;
    public int Delay1 { get; set; }
    public ServiceFailureAction Action2 { get; set; } = ServiceFailureAction.Restart;
    public int Delay2 { get; set; }
    public ServiceFailureAction Action3 { get; set; } = ServiceFailureAction.Restart;
    public int Delay3 { get; set; }

    public SetServiceFailureTask() { }

    public SetServiceFailureTask(string serviceName, int resetPeriod, ServiceFailureAction action1, int delay1, ServiceFailureAction action2, int delay2, ServiceFailureAction action3, int delay3)
    {
        ServiceName = serviceName;
        ResetPeriod = resetPeriod;
        Action1 = action1;
        Delay1 = delay1;
        Action2 = action2;
        Delay2 = delay2;
        Action3 = action3;
        Delay3 = delay3;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string serviceName = context.Resolve(ServiceName);
        progress?.Report(new TaskProgress { Message = $"Configuring failure actions of service: {serviceName}" });

        string actions = string.Join("/", Action(Action1, Delay1), Action(Action2, Delay2), Action(Action3, Delay3));
        var (exitCode, output) = await ServiceControlCommand.RunAsync(
            new[] { "failure", serviceName, "reset=", (ResetPeriod * 86400).ToString(), "actions=", actions },
            cancellationToken).ConfigureAwait(false);
        if (exitCode != 0)
            throw new InvalidOperationException($"Configuring failure actions of '{serviceName}' failed (exit code {exitCode}): {output}");
    }

    // sc.exe takes each action as name/delay in milliseconds; no action has an empty name.
    private static string Action(ServiceFailureAction action, int delaySeconds)
    {
        string name = action switch
        {
            ServiceFailureAction.Restart => "restart",
            ServiceFailureAction.Reboot => "reboot",
            ServiceFailureAction.RunCommand => "run",
            _ => string.Empty
        };
        return $"{name}/{delaySeconds * 1000}";
    }
}
