/*
 * Base for file management requests that target a single file by its long id.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementBaseRequest
{
	public long fileId { get; set; }
}
