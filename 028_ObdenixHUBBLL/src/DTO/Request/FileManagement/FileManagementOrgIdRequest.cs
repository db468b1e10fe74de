/*
 * Carries a single integer orgId value for file management requests.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementOrgIdRequest
{
	public int orgId { get; set; }
}
