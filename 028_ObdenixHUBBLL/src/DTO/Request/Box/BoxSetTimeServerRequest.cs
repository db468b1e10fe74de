/*
 * Request with a new time server and a new time zone for box BoxID.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSetTimeServerRequest : BoxBaseRequest
{
    public string BoxNewTimeServer { get; set; }

    public string BoxNewTimezone { get; set; }
}
