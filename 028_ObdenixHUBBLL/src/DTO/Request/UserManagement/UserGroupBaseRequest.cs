/*
 * Base type whose nullable group ID is inherited by the group requests here; it stays null when
 * unset.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupBaseRequest
{
    public int? UserGroupID { get; set; }
}
