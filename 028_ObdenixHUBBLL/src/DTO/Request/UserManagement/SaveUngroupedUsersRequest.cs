/*
 * Batches ungrouped user entries, each pairing a user ID with an optional inherited group ID.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class SaveUngroupedUsersRequest
{
    public List<SaveUngroupedUserItemRequest> UngroupedUsers { get; set; }
}

public class SaveUngroupedUserItemRequest : UserGroupBaseRequest
{
    public int UserID { get; set; }
}
