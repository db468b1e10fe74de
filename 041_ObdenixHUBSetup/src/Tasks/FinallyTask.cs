using System;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks;

/// <summary>
/// Runs <see cref="Finally"/> after <see cref="Body"/>, success or failure.
///
/// The body's exception keeps propagating unchanged. A cleanup failure must not mask the
/// body's failure: in that case it is logged instead.
/// </summary>
public class FinallyTask : ISetupTask
{
    public FinallyTask()
    {
    }

    /// <summary>
    /// A null cleanup is allowed and makes this task behave like the body alone.
    /// </summary>
    public FinallyTask(ISetupTask body, ISetupTask? @finally)
    {
        Body = body;
        Finally = @finally;
    }

    public ISetupTask Body { get; set; } = null!;
    public ISetupTask? Finally { get; set; }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        Exception? bodyFailure = null;

        try
        {
            // A null body is skipped, but the cleanup still runs.
            if (Body is not null)
            {
                await Body.ExecuteAsync(context, progress, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            bodyFailure = ex;
            // A bare throw rethrows the body's exception with its original stack trace.
            throw;
        }
        finally
        {
            if (Finally is not null)
            {
                try
                {
                    // The cleanup must run even if the setup is being cancelled.
                    await Finally.ExecuteAsync(context, progress, CancellationToken.None).ConfigureAwait(false);
                }
                catch (Exception cleanupFailure) when (bodyFailure is not null)
                {
                    // Filtered by bodyFailure: after a successful body, a cleanup failure
                    // propagates and fails the task; after a failed body, it is only logged so the
                    // body's error surfaces.
                    LogService.LogError("Cleanup after a failed step also failed.", cleanupFailure);
                }
            }
        }
    }
}
