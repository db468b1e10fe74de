/*
 * Names a directory to create under the location inherited from the base request.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementCreateDirectoryRequest : FileManagementLocationRequest
{
	public string directoryName { get; set; }
}
