/*
 * Group assignment for box BoxID: either an existing nullable BoxGroupID, or IsNewGroup together
 * with NewGroupName.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSetGroupRequest : BoxBaseRequest
{
    public int? BoxGroupID { get; set; }

    public bool IsNewGroup { get; set; }

    public string NewGroupName { get; set; }
}
