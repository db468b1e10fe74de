/*
 * Adds a list of per-user-group access rights to set on the file whose id comes from the base
 * request.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Request.FileManagement;

public class FileManagementAccessRightUpdateRequest : FileManagementBaseRequest
{
	public List<FileManagementUserGroupAccessRight> accessRights { get; set; }

}
