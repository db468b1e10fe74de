/*
 * Request that sets whether one access right is selected for one user group.
 */
namespace Obdenix.HUB.BLL.DTO.Request.AccessRight;

public class SaveUserGroupAccessRightRequest
{
    public int UserGroupId { get; set; }
    public int AccessRightId { get; set; }
    public bool Selected { get; set; }
}
