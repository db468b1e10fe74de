/*
 * Chooses between Tasks and ElseTasks by reading one context variable, optionally inverted by
 * Negate, and runs the chosen list in order. CreateReverseTask builds a new ConditionalTask with
 * the same condition whose branches hold each branch's reverse tasks. Which branch gets undone is
 * therefore decided again from the context at the moment the reverse runs.
 */
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.ControlFlow;

public class ConditionalTask : ISetupTask, IReversibleTask
{
    public string Variable { get; set; } = string.Empty;   // variable name without $ (e.g. "TeamViewer_Installed")
    public string? ExpectedValue { get; set; }              // if null, execute when variable is truthy (non-empty and not "false"/"0")
    public bool Negate { get; set; }                        // if true, execute when condition is FALSE
    public List<ISetupTask> Tasks { get; set; } = new();
    public List<ISetupTask> ElseTasks { get; set; } = new();

    public ConditionalTask()
    {
    }

    public ConditionalTask(string variable, params ISetupTask[] tasks)
    {
        Variable = variable;
        Tasks.AddRange(tasks);
    }

    public async Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        // Example: a missing variable gives false, and with Negate set that becomes true, so Tasks
        // run.
        var conditionMet = EvaluateCondition(context);

        if (Negate)
            conditionMet = !conditionMet;

        var tasksToRun = conditionMet ? Tasks : ElseTasks;

        foreach (var task in tasksToRun)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await task.ExecuteAsync(context, progress, cancellationToken);
        }
    }

    /// <summary>
    /// ExpectedValue is itself resolved through the context and compared case-insensitively, so
    /// "Yes" matches "yes". Without it, any value other than empty, "false" or "0" passes,
    /// including "no".
    /// </summary>
    private bool EvaluateCondition(ITaskContext context)
    {
        if (!context.HasVariable(Variable))
            return false;

        var value = context.GetVariable(Variable);

        if (ExpectedValue != null)
            return string.Equals(value, context.Resolve(ExpectedValue), StringComparison.OrdinalIgnoreCase);

        // Truthy check: non-empty and not "false" / "0"
        return !string.IsNullOrEmpty(value)
               && !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)
               && !string.Equals(value, "0", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Then and Else append to their branch and return the instance so calls can be chained.
    /// </summary>
    public ConditionalTask Then(ISetupTask task)
    {
        Tasks.Add(task);
        return this;
    }

    public ConditionalTask Else(ISetupTask task)
    {
        ElseTasks.Add(task);
        return this;
    }

    public ISetupTask? CreateReverseTask(ITaskContext context)
    {
        // Reverse tasks of both branches in reverse order, guarded by the same condition
        var composite = new ConditionalTask
        {
            Variable = Variable,
            ExpectedValue = ExpectedValue,
            Negate = Negate
        };

        // Children that are not reversible, or whose reverse is null, are left out. The rest are
        // added last-to-first so the undo runs in the opposite order.
        foreach (var task in Tasks.AsEnumerable().Reverse())
        {
            if (task is IReversibleTask reversible)
            {
                var reverseTask = reversible.CreateReverseTask(context);
                if (reverseTask != null)
                    composite.Tasks.Add(reverseTask);
            }
        }
        foreach (var task in ElseTasks.AsEnumerable().Reverse())
        {
            if (task is IReversibleTask reversible)
            {
                var reverseTask = reversible.CreateReverseTask(context);
                if (reverseTask != null)
                    composite.ElseTasks.Add(reverseTask);
            }
        }

        // Only return the composite if there are actually reverse tasks
        return composite.Tasks.Count > 0 || composite.ElseTasks.Count > 0 ? composite : null;
    }
}
