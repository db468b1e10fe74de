/*
 * Name-value property change for box BoxID. OriginalName identifies an existing entry, and
 * IsDeleting marks a removal.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxNewPropertyRequest : BoxBaseRequest
{
    public string Name { get; set; }

    public string Value { get; set; }

    public string OriginalName { get; set; }

    public bool IsDeleting { get; set; }
}
