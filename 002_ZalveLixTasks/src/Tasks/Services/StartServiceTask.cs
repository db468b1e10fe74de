/*
 * Starts a Windows service and waits for it to report Running. ExecuteAsync resolves the name and
 * returns at once if the service is already running. Otherwise it calls Start unless a start is
 * pending, then polls the status every 250 ms until the service is Running or the deadline passes.
 * A missing service or a timeout becomes a progress message, and other errors are reported and
 * rethrown. CreateReverseTask pairs this task with StopServiceTask.
 */
using System.ServiceProcess;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Starts a Windows service. If the service does not exist, the task emits a progress
/// warning and continues (it does not fail the pipeline), so that the same setup XML
/// can be rolled out across customers with different service footprints.
/// If the service is already running, the task is a no-op (idempotent).
/// </summary>
public class StartServiceTask : ISetupTask, IReversibleTask
{
    public string ServiceName { get; set; } = string.Empty;
    public int TimeoutSeconds { get; set; } = 30;

    public StartServiceTask() { }

    public StartServiceTask(string serviceName, int timeoutSeconds = 30)
    {
        ServiceName = serviceName;
        TimeoutSeconds = timeoutSeconds;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string serviceName = context.Resolve(ServiceName);
        // A zero or negative value puts the deadline in the past, so the loop gives up after one
        // status check unless the service is already running.
        TimeSpan timeout = TimeSpan.FromSeconds(TimeoutSeconds);

        progress?.Report(new TaskProgress { Message = $"Starting service: {serviceName}" });

        try
        {
            // Constructing the controller does not check the service. Reading Status does, and for
            // an unknown name it throws InvalidOperationException, which the first catch reports
            // as not found and swallows. Any other InvalidOperationException, such as one thrown
            // by Start, takes the same path.
            using var sc = new ServiceController(serviceName);
            if (sc.Status == ServiceControllerStatus.Running)
            {
                progress?.Report(new TaskProgress { Message = $"Service '{serviceName}' is already running" });
                return;
            }

            // A start that is already pending is only awaited, with no second Start call.
            if (sc.Status != ServiceControllerStatus.StartPending)
                sc.Start();

            DateTime deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                sc.Refresh();

                if (sc.Status == ServiceControllerStatus.Running)
                    break;

                // This is the ServiceProcess TimeoutException, and the matching catch below turns
                // it into a warning instead of a failure.
                if (DateTime.UtcNow >= deadline)
                    throw new System.ServiceProcess.TimeoutException();

                await Task.Delay(250, cancellationToken);
            }

            progress?.Report(new TaskProgress { Message = $"Service '{serviceName}' started successfully" });
        }
        catch (InvalidOperationException ex)
        {
            // Service not found
            progress?.Report(new TaskProgress { Message = $"Service '{serviceName}' not found, skipping. Details: {ex.Message}" });
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            progress?.Report(new TaskProgress { Message = $"Warning: Timeout waiting for service '{serviceName}' to start after {TimeoutSeconds}s. Continuing..." });
        }
        catch (PlatformNotSupportedException ex)
        {
            progress?.Report(new TaskProgress { Message = $"[StartServiceTask] PlatformNotSupportedException for service '{serviceName}': {ex.Message}. Ensure the correct runtime DLL for System.ServiceProcess.ServiceController is used (runtimes/win/lib/net8.0/)." });
            // Rethrown, so a platform without service support fails the task.
            throw;
        }
        catch (Exception ex)
        {
            progress?.Report(new TaskProgress { Message = $"[StartServiceTask] Unexpected error starting service '{serviceName}': [{ex.GetType().Name}] {ex.Message}" + (ex.InnerException != null ? $" -> Inner: [{ex.InnerException.GetType().Name}] {ex.InnerException.Message}" : "") });
            // Cancellation from the polling loop also reaches this handler, so it is reported here
            // before being rethrown.
            throw;
        }
    }

    public ISetupTask CreateReverseTask(ITaskContext context)
    {
        // The reverse task gets the unresolved name, which is resolved when that task runs, and a
        // fixed 30-second timeout instead of TimeoutSeconds.
        return new StopServiceTask(ServiceName, 30);
    }
}
