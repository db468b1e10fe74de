/*
 * Base class that supplies BoxID, the target box, to every box request derived from it.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxBaseRequest
{
    public int BoxID { get; set; }
}
