/*
 * Reuses the flow-step execution model collection unchanged as a response type.
 */
using Obdenix.HUB.Flows.Common.Models;

namespace Obdenix.HUB.BLL.DTO.Response.HubFlows;

public class HubFlowStepStateResponse : FlowStepExecutionModelCollection
{
}
