/*
 * Pairs one user group id with a FileManagementAccessEnum value; it is the element type of the
 * access right update request's list.
 */
using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementUserGroupAccessRight
{
	public int userGroupId { get; set; }

	public FileManagementAccessEnum accessRights { get; set; }
}
