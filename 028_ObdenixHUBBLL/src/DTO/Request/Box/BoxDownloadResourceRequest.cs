namespace Obdenix.HUB.BLL.DTO.Request.Box;

/// <summary>
/// Pairs a ObdenixId with a ResourceId to select the resource to fetch from the box.
/// </summary>
public class BoxDownloadResourceRequest : BoxBaseRequest
{
    public string ObdenixId { get; set; }
    public string ResourceId { get; set; }
}
