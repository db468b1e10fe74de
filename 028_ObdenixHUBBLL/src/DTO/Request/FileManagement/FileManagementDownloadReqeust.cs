/*
 * Adds full path strings to the file id array of the base list request.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementDownloadReqeust : FileManagementListBaseRequest
{
	public string[] fullPaths { get; set; }
}
