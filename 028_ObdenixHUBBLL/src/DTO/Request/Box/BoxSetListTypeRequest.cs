/*
 * Carries a list-type value as a plain int and names no box.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxSetListTypeRequest
{
    public int ListType { get; set; }
}
