/*
 * Request to give box group BoxGroupId the name BoxGroupName.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxGroupUpdateRequest
{
    public int BoxGroupId { get; set; }
    public string BoxGroupName { get; set; }
}
