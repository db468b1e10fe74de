/*
 * Maps a User entity to its ID, its name and the group ID of its first group link.
 */
using Obdenix.HUB.Data.Models;
using System.Linq;

namespace Obdenix.HUB.BLL.DTO.Response.UserGroups;

public class UserResponse
{
    public int UserID { get; set; }

    public string UserName { get; set; }

    public int? UserGroupID { get; set; }

    /// <summary>
    /// Not set by the constructor.
    /// </summary>
    public string RoleReadOnlyName { get; set; }

    public UserResponse(User dbModel)
    {
        UserID = dbModel.UserId;
        // Null when the user has no group link; with several links only the first one counts.
        UserGroupID = dbModel.UserGroupUsers.FirstOrDefault()?.UserGroupId;
        UserName = dbModel.UserName;
    }
}
