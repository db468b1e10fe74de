namespace Obdenix.HUB.BLL.DTO.Response.HubFlows
{
    /// <summary>
    /// Describes the role a step plays in a flow.
    /// </summary>
    public enum FlowStepType
    {
        /// <summary>
        /// Trigger, loading and output stages of a flow.
        /// </summary>
        Trigger,
        Loading,
        Output,
        ExecuteFunction,
    }
}
