/*
 * Carries a single integer user group change ID and nothing else.
 */
namespace Obdenix.HUB.BLL.DTO.Request.UserManagement;

public class UserGroupChangeRequest
{
    public int UserGroupChangeId { get; set; }
}
