/*
 * Pairs the inherited file id with the new name to give that file.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementRenameRequest : FileManagementBaseRequest
{
	public string newName { get; set; }
}
