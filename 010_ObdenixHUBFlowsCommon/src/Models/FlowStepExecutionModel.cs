namespace Obdenix.HUB.Flows.Common.Models;

/// <summary>
/// One executed step (or the trigger) of a flow's last run; Error holds the step's failure, if any.
/// </summary>
public class FlowStepExecutionModel
{
    public int Index { get; set; }

    public bool IsTrigger { get; set; }

    public Exception Error { get; set; }
}

/// <summary>
/// The executed steps of a flow's last run, as the runtime service reports them to the hub.
/// </summary>
public class FlowStepExecutionModelCollection : List<FlowStepExecutionModel>
{
    public void TriggerExecuted(int index)
    {
        Add(new FlowStepExecutionModel { Index = index, IsTrigger = true });
    }

    /// <summary>
    /// Records the step; returns true when the step was not recorded before or it gets another error.
    /// A step that failed keeps its error when it is logged again without one.
    /// </summary>
    public bool StepExecuted(int index, Exception error = null)
    {
        var execution = this.FirstOrDefault(e => !e.IsTrigger && e.Index == index);
        if (execution == null)
        {
            Add(new FlowStepExecutionModel { Index = index, Error = error });
            return true;
        }

        if (error == null || execution.Error?.Message == error.Message)
        {
            return false;
        }

        execution.Error = error;
        return true;
    }
}
