/*
 * Pairs an optional inherited user group ID with a selected flag.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class SaveUserGroupTestTagRequest : UserGroupBaseRequest
{
    public bool Selected { get; set; }
}
