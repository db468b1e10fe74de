/*
 * Request to remove a certificate from box BoxID, found by its thumbprint within the named store.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxDeleteCertificateRequest : BoxBaseRequest
{
    public string  Thumbprint { get; set; }
    public string StoreName { get; set; }
}
