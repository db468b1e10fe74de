/*
 * Tree node for a folder hierarchy that starts each node with an empty child list and derives its
 * tree id from path and filename.
 */
using Newtonsoft.Json;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.FileManagement;

public class FileManagementHierarchyItemResponse : FileManagementFileResponse
{
    public FileManagementHierarchyItemResponse(FileManagementBlobHead head) : base(head, "yyyy-MM-ddTHH:mm:ssZ")
    {
        child = new List<FileManagementHierarchyItemResponse>();
        // Concatenates without adding separators, e.g. Path "/docs/" and Filename "a" give
        // "/docs/a/".
        treeId = head.Path + head.Filename + "/";
        // Set to the folder icon whatever isDirectory holds.
        iconName = "fm-folder";
    }

    public List<FileManagementHierarchyItemResponse> child { get; set; }
    public string treeId { get; set; }
    public string iconName { get; set; }
}
