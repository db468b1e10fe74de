/*
 * Remembers the last trigger function name and its parameter values.
 */
namespace Obdenix.HUB.BLL.DTO.Response.HubFlows;
public class HubFlowTriggerPreferenceResponse
{
    public string LastUsedTriggerFunctionName { get; set; }
    public Dictionary<string, object?> LastUsedParameters { get; set; }
}
