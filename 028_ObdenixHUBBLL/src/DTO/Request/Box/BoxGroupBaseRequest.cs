/*
 * Base class that supplies the camel-cased boxGroupId to requests that act on a box group.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxGroupBaseRequest
{
    public int boxGroupId { get; set; }
}
