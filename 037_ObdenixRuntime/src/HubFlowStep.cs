namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a flow step that includes the Obdenix Hub
    /// </summary>
    public abstract class HubFlowStep : FlowStep
    {
    }
}
