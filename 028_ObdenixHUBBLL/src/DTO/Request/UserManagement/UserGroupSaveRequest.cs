/*
 * Pairs an optional inherited group ID with a name string and a key string.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupSaveRequest : UserGroupBaseRequest
{
    public string Name { get; set; }

    public string Key { get; set; }
}
