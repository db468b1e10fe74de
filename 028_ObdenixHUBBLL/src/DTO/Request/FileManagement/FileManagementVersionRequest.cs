/*
 * Adds a version id to the inherited file id, picking one version of that file.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementVersionRequest : FileManagementBaseRequest
{
	public long versionId { get; set; }
}
