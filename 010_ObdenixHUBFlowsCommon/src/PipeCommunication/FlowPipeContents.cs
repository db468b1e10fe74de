namespace Obdenix.HUB.Flows.Common.PipeCommunication;

/// <summary>
/// Content of a StartFlowWithTrigger request: the flow, the trigger function to run and its
/// arguments by parameter name.
/// </summary>
public class FlowTriggerPipeContent
{
    public string FlowId { get; set; }

    public string TriggerFunctionName { get; set; }

    public IDictionary<string, object> Parameters { get; set; }
}

/// <summary>
/// Content of a SetFlowUpdateFlag request: whether the flow's step changes are sent to the hub pipe
/// HubPipeName.
/// </summary>
public class FlowUpdateFlagPipeContent
{
    public string FlowId { get; set; }

    public bool Enabled { get; set; }

    public string HubPipeName { get; set; }
}

/// <summary>
/// Sent to the hub (FlowStepStateChanged) when a flow's trigger or step has run.
/// </summary>
public class FlowStepStateChangedPipeContent
{
    public string ApplicationId { get; set; }

    public string FlowId { get; set; }

    public int StepIndex { get; set; }

    public bool IsTrigger { get; set; }

    public string ErrorMessage { get; set; }

    public bool IsFlowStart { get; set; }

    public int TriggerIndex { get; set; }

    public DateTime? LastStarted { get; set; }
}

/// <summary>
/// Sent to the hub (FlowLogUpdated) for each user log entry of the flow project.
/// </summary>
public class FlowLogUpdatedPipeContent
{
    public string ApplicationId { get; set; }

    public string Message { get; set; }

    public DateTime Created { get; set; }

    public int Level { get; set; }

    public string LevelName { get; set; }

    public string Error { get; set; }
}
