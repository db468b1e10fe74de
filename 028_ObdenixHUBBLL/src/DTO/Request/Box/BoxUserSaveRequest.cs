/*
 * One box user to save: a string id, a user name, a password and a password hash, plus a role id
 * and a role name.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxUserSaveRequest
{
    public string ID { get; set; }

    public string Username { get; set; }

    public string PasswordHash { get; set; }

    public string Password { get; set; }

    public string RoleID { get; set; }

    public string RoleName { get; set; }
}
