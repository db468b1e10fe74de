/*
 * Bundles one flow's identifiers, last start time, log and step arrays, function triggers and
 * trigger preference into a single details payload.
 */
namespace Obdenix.HUB.BLL.DTO.Response.HubFlows;

public class HubFlowDetailsResponse
{
    public int HubFlowId { get; set; }
    public string ProjectFlowId { get; set; }
    public string ApplicationId { get; set; }
    public DateTime? LastStarted { get; set; }
    public HubFlowLogItemResponse[] Logs { get; set; }
    public HubFlowStepItemResponse[] Steps { get; set; }
    public List<HubFlowFunctionTriggerResponse> FunctionTriggers { get; set; }
    public HubFlowTriggerPreferenceResponse TriggerPreference { get; set; }
}
