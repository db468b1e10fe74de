/*
 * Pairs an optional inherited user group ID with a list of hub flow project IDs.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupHubFlowProjectsSaveRequest : UserGroupBaseRequest
{
    public List<int> HubFlowProjectIds { get; set; }
}
