/*
 * Wraps the top-level nodes of a folder tree.
 */
namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class FileManagementHierarchyResponse
    {
        public List<FileManagementHierarchyItemResponse> root { get; set; }
    }
}
