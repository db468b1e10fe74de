/*
 * Pairs an optional inherited group ID with a list of web runtime project IDs.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupWebRuntimeProjectsSaveRequest : UserGroupBaseRequest
{
    public List<int> WebRuntimeProjectIds { get; set; }
}
