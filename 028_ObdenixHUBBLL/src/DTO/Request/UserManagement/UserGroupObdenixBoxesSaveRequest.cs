/*
 * Pairs an optional inherited group ID with a list of box entries, each holding a box ID and login
 * strings.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupObdenixBoxesSaveRequest : UserGroupBaseRequest
{
    public List<UserGroupObdenixBoxItemRequest> Boxes { get; set; }
}

public class UserGroupObdenixBoxItemRequest
{
    public int? UserGroupBoxID { get; set; }

    public int BoxID { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }
}
