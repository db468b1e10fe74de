/*
 * Request to apply the Action string to visualization ID on box BoxID.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxUpdateVisualizationRequest : BoxBaseRequest
{
    public string ID { get; set; }

    public string Action { get; set; }
}
