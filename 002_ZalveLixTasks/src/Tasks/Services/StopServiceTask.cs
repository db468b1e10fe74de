/*
 * Stops a Windows service and waits for it to report Stopped, making a second attempt if the first
 * one times out. The first pass returns at once if the service is already stopped. Otherwise it
 * calls Stop unless a stop is pending, then polls every 250 ms until the service is Stopped or
 * TimeoutSeconds have passed. A missing service is reported and skipped. On timeout a flag is set,
 * and once the first controller is disposed, a new controller sends Stop again and waits up to 10
 * more seconds.
 */
using System.ServiceProcess;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Services;

/// <summary>
/// Stops a Windows service. If the service does not exist, the task emits a progress
/// warning and continues (it does not fail the pipeline), so that the same setup XML
/// can be rolled out across customers with different service footprints.
/// If the service is already stopped, the task is a no-op (idempotent).
/// </summary>
public class StopServiceTask : ISetupTask
{
    public string ServiceName { get; set; } = string.Empty;
    public int TimeoutSeconds { get; set; } = 30;

    public StopServiceTask() { }

    public StopServiceTask(string serviceName, int timeoutSeconds = 30)
    {
        ServiceName = serviceName;
        TimeoutSeconds = timeoutSeconds;
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        string serviceName = context.Resolve(ServiceName);
        TimeSpan timeout = TimeSpan.FromSeconds(TimeoutSeconds);

        progress?.Report(new TaskProgress { Message = $"Stopping service: {serviceName}" });

        // Set only by the timeout catch. It moves the second attempt to after the try, so that
        // attempt runs with a fresh controller.
        bool didTimeout = false;

        try
        {
            // Reading Status throws InvalidOperationException for an unknown service name, and the
            // first catch reports that and swallows it.
            using var sc = new ServiceController(serviceName);
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                progress?.Report(new TaskProgress { Message = $"Service '{serviceName}' is already stopped" });
                return;
            }

            if (sc.Status != ServiceControllerStatus.StopPending)
                sc.Stop();

            DateTime deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                sc.Refresh();

                if (sc.Status == ServiceControllerStatus.Stopped)
                    break;

                // The catch below records this timeout without reporting it; the message comes
                // from the second attempt instead.
                if (DateTime.UtcNow >= deadline)
                    throw new System.ServiceProcess.TimeoutException();

                await Task.Delay(250, cancellationToken);
            }

            progress?.Report(new TaskProgress { Message = $"Service '{serviceName}' stopped successfully" });
        }
        catch (InvalidOperationException ex)
        {
            // Service not found
            progress?.Report(new TaskProgress { Message = $"Service '{serviceName}' not found, skipping. Details: {ex.Message}" });
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            didTimeout = true;
        }
        catch (PlatformNotSupportedException ex)
        {
            progress?.Report(new TaskProgress { Message = $"[StopServiceTask] PlatformNotSupportedException for service '{serviceName}': {ex.Message}. Ensure the correct runtime DLL for System.ServiceProcess.ServiceController is used (runtimes/win/lib/net8.0/)." });
            throw;
        }
        catch (Exception ex)
        {
            progress?.Report(new TaskProgress { Message = $"[StopServiceTask] Unexpected error stopping service '{serviceName}': [{ex.GetType().Name}] {ex.Message}" + (ex.InnerException != null ? $" -> Inner: [{ex.InnerException.GetType().Name}] {ex.InnerException.Message}" : "") });
            // Cancellation during the first wait also arrives here and is rethrown after the
            // report.
            throw;
        }

        if (didTimeout)
        {
            progress?.Report(new TaskProgress { Message = $"Timeout waiting for service '{serviceName}' to stop after {TimeoutSeconds}s — trying to kill" });
            try
            {
                using var sc = new ServiceController(serviceName);
                // The service may have stopped between the two passes, in which case nothing more
                // is done.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    // Try to send stop command and wait a bit more
                    sc.Stop();
                    // The 10 seconds are fixed and do not depend on TimeoutSeconds. Reaching the
                    // deadline just ends the loop, so if the service is still running, the task
                    // completes without any further message.
                    DateTime deadline = DateTime.UtcNow + TimeSpan.FromSeconds(10);
                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        sc.Refresh();
                        if (sc.Status == ServiceControllerStatus.Stopped || DateTime.UtcNow >= deadline)
                            break;
                        await Task.Delay(250, cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException) { throw; }
            catch
            {
                // Any failure in the second pass other than cancellation ends as this warning
                // instead of failing the task; cancellation is rethrown by the handler just above.
                progress?.Report(new TaskProgress { Message = $"Warning: Service '{serviceName}' could not be stopped. Files may be locked." });
            }
        }
    }
}
