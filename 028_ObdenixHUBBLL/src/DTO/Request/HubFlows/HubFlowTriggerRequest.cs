/*
 * Names a function to trigger on a hub flow and passes it named parameters of any type;
 * SavePreference is false unless set.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.HubFlows;

public class HubFlowTriggerRequest
{
	public int HubFlowId { get; set; }

	public string TriggerFunctionName { get; set; }

	public Dictionary<string, object> Parameters { get; set; }

    public bool SavePreference { get; set; } = false;
}
