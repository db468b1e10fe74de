/*
 * Holds a source blob head ID, an application ID and an access flag.
 */
namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

public class WebRuntimeSourceFileResponse
{
    public long SourceBlobHeadId { get; set; }

    public string ApplicationId { get; set; }

    public bool Accessible { get; set; }
}
