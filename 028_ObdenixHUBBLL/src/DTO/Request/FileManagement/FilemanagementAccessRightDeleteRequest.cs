/*
 * Names the user group whose access right on the inherited file id is addressed.
 */
namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FilemanagementAccessRightDeleteRequest : FileManagementBaseRequest
{
	public int userGroupId { get; set; }
}
