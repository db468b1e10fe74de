/*
 * Carries only a branch name for an update-file download and names no box.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxDownloadUpdateFileRequest
{
    public string Branch { get; set; }
}
