/*
 * Declares access control for file-management blobs. Its calls check a FileManagementAccessEnum
 * right by a list of head ids, a single head id or a location string. They also read, replace,
 * delete, assign or modify the per-group rights stored for a blob head.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.DTO.Request.FileManagement;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public interface IFileManagementAccessService
    {
        Task<bool> CheckAccessRightsAsync(List<long> blobHeadIds, FileManagementAccessEnum access);
        Task<bool> CheckAccessRightsAsync(long blobHeadId, FileManagementAccessEnum access);
        Task<bool> CheckAccessRightsAsync(string location, FileManagementAccessEnum access);
        Task<ResponseResult> UpdateAccessRightsAsync(long blobHeadId, List<DTO.Request.FileManagement.FileManagementUserGroupAccessRight> accessRights);
        Task<ResponseResult> DeleteAccessRightsAsync(long blobHeadId, int groupId);
        Task<ResponseResult> GetAccessRightsAsync(long blobHeadId);
        /// <summary>
        /// Both assign calls grant ReadWriteExecute unless rights is passed; they differ only in
        /// taking a parentPath or a user group key.
        /// </summary>
        Task AssignAccessRightsAsync(FileManagementBlobHead head, string parentPath, FileManagementAccessEnum rights = FileManagementAccessEnum.ReadWriteExecute);
        Task AssignAccessRightsByUserGroupKeyAsync(FileManagementBlobHead head, string groupKey, FileManagementAccessEnum rights = FileManagementAccessEnum.ReadWriteExecute);
        Task ModifyAccessRightsAsync(long blobHeadId);
    }
}
