/*
 * Wraps a flat list of file and folder entries.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class FileManagementListResponse
    {
        public List<FileManagementFileResponse> files { get; set; }
    }
}
