/*
 * Grants one access right to one user group by joining their ids.
 */
namespace Obdenix.HUB.Data.Models;

public partial class UserGroupAccessRight
{
    public int UserGroupAccessRightId { get; set; }
    public int UserGroupId { get; set; }
    public int AccessRightId { get; set; }

    public UserGroup UserGroup { get; set; }
    public AccessRight AccessRight { get; set; }
}
