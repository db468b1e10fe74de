/*
 * Manages per-user-group access rights on file-management entries, each identified by a Path with
 * leading and trailing slashes plus a Filename. Changing a right on a directory also changes the
 * entries the repository returns for its full path. Granting a right also adds it to each ancestor
 * folder, without overwriting a level already set there. The check methods let admins through and
 * otherwise compare the right of the current user's group against the required level. Edits are
 * only tracked by the database context; UpdateAccessRightsAsync and DeleteAccessRightsAsync save
 * them, while the Assign and Modify methods leave saving to the caller.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.FileManagement;
using Obdenix.HUB.BLL.DTO.Response.FileManagement;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using FileManagementUserGroupAccessRight = Obdenix.HUB.Data.Models.FileManagementUserGroupAccessRight;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    public class FileManagementAccessService : IFileManagementAccessService
    {
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        /// <summary>
        /// Supplies the current UserID, which drives the admin test, the group lookups and the
        /// creator group in the assign methods.
        /// </summary>
        private readonly IAuthSessionService _session;

        public FileManagementAccessService(IObdenixHUBDatabase db, IAuthSessionService session)
        {
            _obdenixDatabase = db;
            _session = session;
        }


        /// <summary>
        /// Applies each requested group change to one entry and its tree, saves once, and returns
        /// the entry's rights together with the user groups that have no right on it. A None level
        /// removes the group's right, and any other level sets it. Any exception is logged and
        /// turned into a failure result, and the response is then not built.
        /// </summary>
        public async Task<ResponseResult> UpdateAccessRightsAsync(long blobHeadId, List<DTO.Request.FileManagement.FileManagementUserGroupAccessRight> accessRights)
        {
            try
            {
                var blobHead = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetBlobHeadWithAccessRightsAsync(blobHeadId);

                foreach (var accessRight in accessRights)
                {
                    if (accessRight.accessRights == FileManagementAccessEnum.None)
                    {
                        await DeleteAccessRightAsync(blobHead, accessRight.userGroupId);
                    } 
                    else
                    {
                        await UpdateAccessRightAsync(blobHead, accessRight.userGroupId, accessRight.accessRights);
                    }
                }
                
                // A single save commits every removal, update and insert queued by the loop, so a
                // failure here stores none of them.
                await _obdenixDatabase.SaveChangesAsync();
                var groups = await _obdenixDatabase.UserGroupRepository.GetUserGroupsAsync();
                var response = new FileManagementAccessRightsResponse(blobHead);
                // Keeps only groups with no entry on this head, so a group never appears both as
                // holder and as candidate.
                response.groups = groups
                    .Where(g => !blobHead.AccessRights.Any(a => a.UserGroupId == g.UserGroupId))
                    .Select(g => new FileManagementAccessRightUserGroup(g)).ToList();

                return new ResponseResult<FileManagementAccessRightsResponse>(null, null, response);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to adjust access rights");
            }
        }

        /// <summary>
        /// Sets the group's level on the head, overwriting any existing one, and does the same for
        /// every entry found under a directory. It then walks up the path and makes sure each
        /// ancestor folder has some right for the group, so the entry stays reachable from above.
        /// </summary>
        private async Task UpdateAccessRightAsync(
            FileManagementBlobHead blobHead,
            int groupId,
            FileManagementAccessEnum access)
        {
            AddOrAdjustAccessRights(blobHead, groupId, access);
            _obdenixDatabase.FileManagementBlobHeadRepository.Update(blobHead);

            if (blobHead.IsDirectory)
            {
                var blobHeadsBelow =
                    await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetBlobHeadsWithAccessRightsAsync(blobHead.Path + blobHead.Filename);

                foreach (var below in blobHeadsBelow)
                {
                    AddOrAdjustAccessRights(below, groupId, access);

                    _obdenixDatabase.FileManagementBlobHeadRepository.Update(below);
                }
            }

            // Entries at the root have no ancestor folder to update.
            if (blobHead.Path != "/")
            {
                var childNameToAdd = blobHead.Filename;
                string newPath = blobHead.Path;

                // Each pass turns newPath into its parent path and picks the folder name that was
                // last in it. For example, with Path "/a/b/": Split gives ["", "a", "b", ""], so
                // the child is "b" and newPath becomes "/a/". The next pass gives child "a" and
                // newPath "/". The ancestor folders looked up are therefore ("/a/", "b") and then
                // ("/", "a").
                while (newPath != "/")
                {
                    var path = newPath.Split("/", StringSplitOptions.None);
                    childNameToAdd = path[path.Length - 2];

                    newPath = newPath.Remove(newPath.LastIndexOf('/'));
                    newPath = newPath.Substring(0, newPath.LastIndexOf('/') + 1);

                    var aboveHead = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetBlobHeadWithAccessRightsAsync(newPath, childNameToAdd);
                    // overwrite false only adds a missing right, so a level already set on an
                    // ancestor is kept even if it is higher or lower.
                    AddOrAdjustAccessRights(aboveHead, groupId, access, false);
                    _obdenixDatabase.FileManagementBlobHeadRepository.Update(aboveHead);
                }
            }
        }

        /// <summary>
        /// Removes the group from the entry and from everything under a directory. Ancestor folders
        /// keep their right, so only the granting path in UpdateAccessRightAsync spreads upward.
        /// </summary>
        private async Task DeleteAccessRightAsync(FileManagementBlobHead blobHead, int groupId)
        {
            RemoveAccessRights(blobHead, groupId);

            if (blobHead.IsDirectory)
            {
                var blobHeadsBelow = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetBlobHeadsWithAccessRightsAsync(blobHead.Path + blobHead.Filename);
                foreach (var below in blobHeadsBelow)
                {
                    RemoveAccessRights(below, groupId);
                }
            }
        }

        /// <summary>
        /// Every id must pass. The loop stops at the first denial, and an empty list returns true.
        /// Any exception, such as a user with no group, yields false.
        /// </summary>
        public async Task<bool> CheckAccessRightsAsync(List<long> blobHeadIds, FileManagementAccessEnum requiredAccess)
        {
            try
            {
                foreach (var headId in blobHeadIds)
                {
                    if (!(await CheckEntryAccessRightsAsync(headId, requiredAccess)))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wraps the id-based check so that any exception becomes a denial rather than an error.
        /// </summary>
        public async Task<bool> CheckAccessRightsAsync(long blobHeadId, FileManagementAccessEnum requiredAccess)
        {
            try
            {
                return await CheckEntryAccessRightsAsync(blobHeadId, requiredAccess);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wraps the path-based check so that any exception becomes a denial rather than an error.
        /// </summary>
        public async Task<bool> CheckAccessRightsAsync(string location, FileManagementAccessEnum requiredAccess)
        {
            try
            {
                return await CheckEntryAccessRightsAsync(location, requiredAccess);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes one group's right from the entry and, for a directory, from all entries below
        /// it, then saves. It returns the same response shape as UpdateAccessRightsAsync, built
        /// from GetAllAsync groups.
        /// </summary>
        public async Task<ResponseResult> DeleteAccessRightsAsync(long blobHeadId, int groupId)
        {
            try
            {
                var blobHead = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetBlobHeadWithAccessRightsAsync(blobHeadId);

                RemoveAccessRights(blobHead, groupId);

                if (blobHead.IsDirectory)
                {
                    var blobHeadsBelow = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetBlobHeadsWithAccessRightsAsync(blobHead.Path + blobHead.Filename);
                    foreach (var head in blobHeadsBelow)
                    {
                        RemoveAccessRights(head, groupId);
                    }
                }
                await _obdenixDatabase.SaveChangesAsync();
                var groups = await _obdenixDatabase.UserGroupRepository.GetAllAsync();

                var response = new FileManagementAccessRightsResponse(blobHead);
                response.groups = groups
                    .Where(g => !blobHead.AccessRights.Any(a => a.UserGroupId == g.UserGroupId))
                    .Select(g => new FileManagementAccessRightUserGroup(g)).ToList();

                return new ResponseResult<FileManagementAccessRightsResponse>(null, null, response);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to adjust access rights");
            }
        }

        /// <summary>
        /// Read-only: builds the response without changing or saving anything.
        /// </summary>
        public async Task<ResponseResult> GetAccessRightsAsync(long headId)
        {
            try
            {
                var blobHead = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetBlobHeadWithAccessRightsAsync(headId);
                var groups = await _obdenixDatabase.UserGroupRepository.GetUserGroupsAsync();

                var response = new FileManagementAccessRightsResponse(blobHead);
                response.groups = groups
                    .Where(g => !blobHead.AccessRights.Any(a => a.UserGroupId == g.UserGroupId))
                    .Select(g => new FileManagementAccessRightUserGroup(g)).ToList();

                return new ResponseResult<FileManagementAccessRightsResponse>(null, null, response);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to get access rights");
            }
        }

        private Task<bool> UserIsAdminAsync()
        {
            return _obdenixDatabase.Users.IsAdmin(_session.UserID);
        }

        /// <summary>
        /// Checks by full path. Admins pass, and so do the root and any path with no matching
        /// entry; only a found entry is checked against the user's group.
        /// </summary>
        private async Task<bool> CheckEntryAccessRightsAsync(string path, FileManagementAccessEnum requiredAccess)
        {
            if (await UserIsAdminAsync())
            {
                return true;
            }

            if (path != "/")
            {
                // Trailing slash is dropped so "/a/b/" and "/a/b" find the same entry.
                if (path.EndsWith("/"))
                {
                    path = path.Remove(path.Length - 1);
                }

                var head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetBlobHeadWithAccessRightsAsync(path);

                if (head != null)
                {
                    // Only the single group returned for the user is considered. If no group is
                    // found, the member access throws and the public wrapper returns false.
                    var groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;

                    var accessRight =
                        head.AccessRights.FirstOrDefault(a => a.UserGroupId == groupId);
                    // Relies on the enum's numeric order, so a higher level satisfies any lower
                    // requirement.
                    return accessRight != null && accessRight.AccessRights >= requiredAccess;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike the path check, a missing entry or a missing right here denies access.
        /// </summary>
        private async Task<bool> CheckEntryAccessRightsAsync(long headId, FileManagementAccessEnum requiredAccess)
        {
            if (await UserIsAdminAsync())
            {
                return true;
            }

            var groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;
            var accessRight = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetByBlobHeadIdAsync(headId, groupId);

            if (accessRight == null || accessRight.AccessRights < requiredAccess)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With overwrite true an existing level is replaced or a new one added. With false, only a
        /// missing right is added.
        /// </summary>
        private void AddOrAdjustAccessRights(
            FileManagementBlobHead head,
            int groupId,
            FileManagementAccessEnum access,
            bool overwrite = true)
        {
            var alreadySetGroupAccessRight = head.AccessRights.FirstOrDefault(a => a.UserGroupId == groupId);
            if (alreadySetGroupAccessRight != null && overwrite)
            {
                alreadySetGroupAccessRight.AccessRights = access;
            }
            else if (alreadySetGroupAccessRight == null)
            {
                AddAccessRight(head, groupId, access);
            }
        }

        /// <summary>
        /// Deletion goes through the repository. If the group has no right on the head, nothing
        /// happens.
        /// </summary>
        private void RemoveAccessRights(FileManagementBlobHead head, int groupId)
        {
            var alreadySetGroupAccessRight = head.AccessRights.FirstOrDefault(a => a.UserGroupId == groupId);
            if (alreadySetGroupAccessRight != null)
            {
                _obdenixDatabase.FileManagementUserGroupAccessRightRepository.Remove(alreadySetGroupAccessRight);
            }
        }

        /// <summary>
        /// The new right is linked to the head through BlobHead and placed in its collection. The
        /// list is created when it is null.
        /// </summary>
        private void AddAccessRight(FileManagementBlobHead head, int groupId, FileManagementAccessEnum access)
        {
            var newAccessRights = new FileManagementUserGroupAccessRight
            {
                AccessRights = access,
                UserGroupId = groupId,
                BlobHead = head,
            };
            if (head.AccessRights != null)
            {
                head.AccessRights.Add(newAccessRights);
            }
            else
            {
                head.AccessRights = new List<FileManagementUserGroupAccessRight>() { newAccessRights };
            }
        }

        /// <summary>
        /// Gives a new entry the given group's right plus the rights of the folders above path for
        /// every other group. Skipping the given group avoids a second row for it when it already
        /// holds a right above. At the root only the given group is added.
        /// </summary>
        private async Task AddAccessRightsAsync(FileManagementBlobHead head, string path, int groupId, FileManagementAccessEnum access)
        {
            AddAccessRight(head, groupId, access);

            if (path != "/")
            {
                var rights = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetAboveFoldersAccessRightsAsync(path);
                foreach (var right in rights.Where(r => r.UserGroupId != groupId))
                {
                    AddAccessRight(head, right.UserGroupId, right.AccessRights);
                }
            }
        }

        /// <summary>
        /// Grants the current user's group (Full unless told otherwise) on a new entry and inherits
        /// the other groups' rights from parentPath.
        /// </summary>
        public async Task AssignAccessRightsAsync(FileManagementBlobHead head, string parentPath, FileManagementAccessEnum rights = FileManagementAccessEnum.Full)
        {
            var groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;

            await AddAccessRightsAsync(head, parentPath, groupId, rights);
        }

        /// <summary>
        /// Replaces the entry's own rights with copies of the rights of the folder above it. At the
        /// root, it uses a single Full right for the current user's group instead. For a directory,
        /// the same set is applied to each entry ListDirectoryAsync returns for it. Nothing is
        /// saved here.
        /// </summary>
        public async Task ModifyAccessRightsAsync(long blobHeadId)
        {
            var head = await _obdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(blobHeadId);

            // Get the rights of the folder above, if one exists.
            List<FileManagementUserGroupAccessRight> aboveRights = new List<FileManagementUserGroupAccessRight>();
            if (head.Path != "/")
            {
                aboveRights = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetAboveFoldersAccessRightsAsync(head.Path);
            }
            else
            {
                var groupId = (await _obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(_session.UserID)).UserGroupId;
                aboveRights.Add(new FileManagementUserGroupAccessRight { UserGroupId = groupId, AccessRights = FileManagementAccessEnum.Full });
            }

            // Delete current rights of the folder itself.
            var currentRights = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetAllByBlobHeadIdAsync(head.FileManagementBlobHeadId);
            _obdenixDatabase.FileManagementUserGroupAccessRightRepository.RemoveRange(currentRights);

            // Apply folder above rights for the folder itself.
            var aboveRightsHead = aboveRights.Select(r => new FileManagementUserGroupAccessRight { UserGroupId = r.UserGroupId, AccessRights = r.AccessRights }).ToList();
            aboveRightsHead.ForEach(r => { r.BlobHead = head; });
            _obdenixDatabase.FileManagementUserGroupAccessRightRepository.AddRange(aboveRightsHead);

            if (head.IsDirectory)
            {
                var currentContent = await _obdenixDatabase.FileManagementBlobHeadRepository.ListDirectoryAsync(head.Path + head.Filename);
                foreach (var entry in currentContent)
                {
                    // Delete current rights.
                    var currentRightsEntry = await _obdenixDatabase.FileManagementUserGroupAccessRightRepository.GetAllByBlobHeadIdAsync(entry.FileManagementBlobHeadId);
                    _obdenixDatabase.FileManagementUserGroupAccessRightRepository.RemoveRange(currentRightsEntry);

                    // Apply folder above rights.
                    var aboveRightsEntry = aboveRights.Select(r => new FileManagementUserGroupAccessRight { UserGroupId = r.UserGroupId, AccessRights = r.AccessRights }).ToList();
                    aboveRightsEntry.ForEach(r => { r.BlobHead = entry; });
                    _obdenixDatabase.FileManagementUserGroupAccessRightRepository.AddRange(aboveRightsEntry);
                }
            }
        }

        /// <summary>
        /// Like AssignAccessRightsAsync, but the group is found by key, and the entry's own Path
        /// serves as the parent path for inheritance.
        /// </summary>
        public async Task AssignAccessRightsByUserGroupKeyAsync(FileManagementBlobHead head, string groupKey, FileManagementAccessEnum access = FileManagementAccessEnum.Full)
        {
            var groupId = (await _obdenixDatabase.UserGroupRepository.GetUserGroupAsync(groupKey)).UserGroupId;

            await AddAccessRightsAsync(head, head.Path, groupId, access);
        }

    }
}
