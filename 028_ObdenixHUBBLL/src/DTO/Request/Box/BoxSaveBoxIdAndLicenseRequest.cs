/*
 * Request to store a box id value and a license text for box BoxID.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSaveBoxIdAndLicenseRequest : BoxBaseRequest
{
    public string License { get; set; }

    public string BoxIdValue { get; set; }
}
