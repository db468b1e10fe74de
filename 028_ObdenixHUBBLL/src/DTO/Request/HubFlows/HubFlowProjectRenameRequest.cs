/*
 * Carries an application id string and the new name for a hub flow project.
 */
using System;

namespace Obdenix.HUB.BLL.DTO.Request.HubFlows
{
    public class HubFlowProjectRenameRequest
    {
		public string ApplicationId { get; set; }
		public string Name { get; set; }

	}
}
