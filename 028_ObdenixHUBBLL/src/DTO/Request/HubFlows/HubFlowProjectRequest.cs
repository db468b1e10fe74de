/*
 * Identifies a hub flow project by its application id string.
 */
using System;

namespace Obdenix.HUB.BLL.DTO.Request.HubFlows
{
    public class HubFlowProjectRequest
    {
		public string ApplicationId { get; set; }
	}
}
