/*
 * Runs child tasks one after another in list order, passing the same context, progress and token
 * to each. Cancellation is checked before every child, and an exception from a child stops the
 * remaining ones. Add returns the instance so calls can be chained.
 */
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.ControlFlow;

public class CompositeTask : ISetupTask
{
    public List<ISetupTask> Tasks { get; set; } = new();

    public CompositeTask()
    {
    }

    public CompositeTask(params ISetupTask[] tasks)
    {
        Tasks.AddRange(tasks);
    }

    public CompositeTask(IEnumerable<ISetupTask> tasks)
    {
        Tasks.AddRange(tasks);
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        foreach (var task in Tasks)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await task.ExecuteAsync(context, progress, cancellationToken);
        }
    }

    public CompositeTask Add(ISetupTask task)
    {
        Tasks.Add(task);
        return this;
    }
}
