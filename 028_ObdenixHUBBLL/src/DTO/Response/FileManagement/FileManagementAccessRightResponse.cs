/*
 * Turns file-management entities into response objects describing which user groups hold which
 * access rights on a file or folder. FileManagementAccessRightsResponse builds its accessRights
 * list by wrapping each of the head's group rights in FileManagementAccessRight, which reads the
 * group's name and id through its UserGroup navigation.
 */
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.FileManagement
{
    public class FileManagementAccessRight
    {
        /// <summary>
        /// groupRights.UserGroup must be loaded, otherwise reading its Name throws
        /// NullReferenceException.
        /// </summary>
        public FileManagementAccessRight(FileManagementUserGroupAccessRight groupRights)
        {
            accessRights = groupRights.AccessRights;
            userGroupName = groupRights.UserGroup.Name;
            userGroupId = groupRights.UserGroup.UserGroupId;
        }
        public FileManagementAccessEnum accessRights { get; set; }

        public string userGroupName { get; set; }

        public int userGroupId { get; set; }
    }
    public class FileManagementAccessRightUserGroup
    {
        public FileManagementAccessRightUserGroup(UserGroup group)
        {
            userGroupName = group.Name;
            userGroupId = group.UserGroupId;
        }

        public string userGroupName { get; set; }

        public int userGroupId { get; set; }
    }
    public class FileManagementAccessRightsResponse
    {
        public FileManagementAccessRightsResponse(FileManagementBlobHead head)
        {
            headId = head.FileManagementBlobHeadId;
            name = head.Filename;
            path = head.Path;
            isDirectory = head.IsDirectory;
            // head.AccessRights must be non-null; the Select result is copied into a new list
            // here, so later changes to the head's collection do not show up.
            accessRights = head.AccessRights.Select(a => new FileManagementAccessRight(a)).ToList();
        }
        public long headId { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public bool isDirectory { get; set; }

        public List<FileManagementAccessRight> accessRights { get; set; }
        /// <summary>
        /// The constructor never sets this, so it stays null unless the caller assigns it.
        /// </summary>
        public List<FileManagementAccessRightUserGroup> groups { get; set; }
    }
}
