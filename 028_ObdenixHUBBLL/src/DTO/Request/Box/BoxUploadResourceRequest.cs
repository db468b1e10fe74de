/*
 * Upload of one form file to box BoxID, keyed by ObdenixId and ResId.
 */
using Microsoft.AspNetCore.Http;

namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxUploadResourceRequest : BoxBaseRequest
{
    public IFormFile File { get; set; }

    public string ObdenixId { get; set; }
    public string ResId { get; set; }
}
