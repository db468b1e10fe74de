/*
 * Request to store whether box group boxGroupId is shown expanded.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxGroupExpandedStateRequest : BoxGroupBaseRequest
{
        public bool isExpanded { get; set; }
}
