/*
 * Request for the details of box BoxID. It adds nothing to the inherited id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxGetDetailsRequest : BoxBaseRequest
{
}
