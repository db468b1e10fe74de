/*
 * Carries an optional inherited user group ID and a new group name.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class AssignCurrentUserToGroupRequest : UserGroupBaseRequest
{
    public string NewUserGroupName { get; set; }
}
