/*
 * Tracks a running flow's status and current step index, which starts at -1 before any step.
 */
namespace Obdenix.Runtime;

public class FlowExecutionContext
{
    public int CurrentStepIndex { get; set; } = -1;

    public FlowStatus Status { get; set; }
}
