/*
 * Log-file request for box BoxID, carrying a runtime flag and a file name.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxDeleteAllLogFilesRequest : BoxBaseRequest
{
    public bool IsRuntime { get; set; }
    public string FileName { get; set; }
}
