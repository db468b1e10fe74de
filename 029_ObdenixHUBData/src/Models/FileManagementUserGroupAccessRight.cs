/*
 * Grants one user group a FileManagementAccessEnum value on one file head, linked by both ids and
 * two navigations initialised with null!.
 */
#nullable disable
using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.Data.Models;

public class FileManagementUserGroupAccessRight
{
    public int FileManagementUserGroupAccessRightId { get; set; }
    public long FileManagementBlobHeadId { get; set; }
    public int UserGroupId { get; set; }
    public FileManagementAccessEnum AccessRights { get; set; }

    public virtual FileManagementBlobHead BlobHead { get; set; } = null!;
    public virtual UserGroup UserGroup { get; set; } = null!;
}
