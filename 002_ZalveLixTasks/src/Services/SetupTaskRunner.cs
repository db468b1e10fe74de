using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Services;

/// <summary>
/// Runs a list of setup tasks in order against one context. A task that fails, or a cancel,
/// stops the run: the failure is reported and rethrown, and what the tasks before it did stays
/// as it is, for the caller to roll back its own way (the setups restore their *_backup folders
/// through their rollback pipelines). <see cref="IReversibleTask.CreateReverseTask"/> gives the
/// uninstall steps.
/// </summary>
public class SetupTaskRunner
{
    private readonly List<ISetupTask> _tasks = new();
    private CancellationTokenSource? _cts;

    public SetupTaskRunner() : this(new TaskContext())
    {
    }

    public SetupTaskRunner(ITaskContext context)
    {
        Context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public ITaskContext Context { get; }

    /// <summary>The queued tasks, in run order.</summary>
    public IReadOnlyList<ISetupTask> Tasks => _tasks;

    public bool IsRunning { get; private set; }

    public bool IsCancellationRequested => _cts?.IsCancellationRequested ?? false;

    public event EventHandler? Cancelled;

    public void AddTask(ISetupTask task)
    {
        ArgumentNullException.ThrowIfNull(task);
        _tasks.Add(task);
    }

    public void SetVariable(string name, string value) => Context.SetVariable(name, value);

    /// <summary>Requests cancellation; the running task sees it through its token.</summary>
    public void Cancel()
    {
        if (_cts is null || _cts.IsCancellationRequested)
            return;
        _cts.Cancel();
        Cancelled?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The uninstall counterparts of the queued reversible tasks, last task first, derived
    /// against this runner's context.
    /// </summary>
    public List<ISetupTask> GetUninstallTasks()
    {
        var result = new List<ISetupTask>();
        for (int i = _tasks.Count - 1; i >= 0; i--)
        {
            if (_tasks[i] is IReversibleTask reversible && reversible.CreateReverseTask(Context) is { } reverse)
                result.Add(reverse);
        }
        return result;
    }

    public async Task ExecuteAsync(IProgress<SetupProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        if (IsRunning)
            throw new InvalidOperationException("The setup is already running.");

        IsRunning = true;
        _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        int total = _tasks.Count;
        try
        {
            for (int i = 0; i < total; i++)
            {
                ISetupTask task = _tasks[i];
                int index = i;
                // Each task's own progress is placed inside its share of the whole run.
                var taskProgress = new InlineProgress<TaskProgress>(p => progress?.Report(new SetupProgress
                {
                    TaskMessage = p.Message,
                    CurrentTaskIndex = index,
                    TotalTasks = total,
                    OverallPercentComplete = (index * 100.0 + Math.Clamp(p.PercentComplete ?? 0, 0, 100)) / total
                }));

                try
                {
                    // Checked here, inside the try, so a cancel between two tasks is undone too.
                    _cts.Token.ThrowIfCancellationRequested();
                    await task.ExecuteAsync(Context, taskProgress, _cts.Token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    progress?.Report(new SetupProgress
                    {
                        TaskMessage = $"{task.GetType().Name} failed: {ex.Message}",
                        CurrentTaskIndex = index,
                        TotalTasks = total,
                        IsFailed = true,
                        Error = ex,
                        OverallPercentComplete = index * 100.0 / total
                    });
                    throw;
                }

                progress?.Report(new SetupProgress
                {
                    CurrentTaskIndex = index,
                    TotalTasks = total,
                    OverallPercentComplete = (index + 1) * 100.0 / total,
                    IsComplete = index == total - 1
                });
            }
        }
        finally
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Reports on the calling thread, so a task's messages reach the caller's
    /// <see cref="Progress{T}"/> in order.
    /// </summary>
    private sealed class InlineProgress<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }
}
