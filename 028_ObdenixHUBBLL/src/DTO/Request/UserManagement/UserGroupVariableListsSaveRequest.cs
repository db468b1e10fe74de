/*
 * Pairs an optional inherited group ID with a list of variable list IDs.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupVariableListsSaveRequest : UserGroupBaseRequest
{
    public List<int> VariableListIDs { get; set; }
}
