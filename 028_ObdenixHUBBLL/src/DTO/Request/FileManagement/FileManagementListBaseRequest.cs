/*
 * Base for requests that address several files by an array of long ids.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementListBaseRequest
{
	public long[] fileIds { get; set; }
}
