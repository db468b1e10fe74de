/*
 * Request naming a box, further box ids in Boxes, and the users to apply. Each user item carries
 * ids, names, credentials and an editable flag.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxAvailabilityUserRequest : BoxBaseRequest
{
    public List<BoxAvailabilityUserItemParams> Users { get; set; }

    public List<int> Boxes { get; set; }
}

public class BoxAvailabilityUserItemParams
{
    /// <summary>
    /// UserBoxID and HUBUserID default to 0 when they are not supplied.
    /// </summary>
    public int UserBoxID { get; set; } = 0;
    public int HUBUserID { get; set; } = 0;
    public string HUBUserName { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public bool IsEditable { get; set; }
}
