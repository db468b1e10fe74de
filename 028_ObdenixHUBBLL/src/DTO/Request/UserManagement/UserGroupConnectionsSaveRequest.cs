/*
 * Pairs an optional inherited user group ID with a list of connection IDs.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupConnectionsSaveRequest : UserGroupBaseRequest
{
    public List<int> ConnectionIDs { get; set; }
}
