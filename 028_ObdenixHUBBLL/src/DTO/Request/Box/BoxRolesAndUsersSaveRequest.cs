/*
 * Saves box users and roles together for box BoxID, with further target boxes listed in Boxes.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxRolesAndUsersSaveRequest : BoxBaseRequest
{
    public List<BoxUserSaveRequest> Users { get; set; }

    public List<BoxRoleSaveRequest> Roles { get; set; }

    public List<int> Boxes { get; set; }
}
