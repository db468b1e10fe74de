/*
 * Pairs a required user ID with an optional inherited group ID.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserSaveRequest : UserGroupBaseRequest
{
    public int UserID { get; set; }
}
