/*
 * Carries only a user ID as a single integer.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserDeleteRequest
{
    public int UserID { get; set; }
}
