using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Interfaces;

/// <summary>
/// Defines a task that can be executed as part of a setup workflow.
/// </summary>
public interface ISetupTask
{
    /// <summary>
    /// Executes the task asynchronously.
    /// </summary>
    /// <param name="context">The shared task context containing variables.</param>
    /// <param name="progress">Optional progress reporter for nested progress.</param>
    /// <param name="cancellationToken">Cancellation token for graceful shutdown.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default);
}
