using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    /// <summary>
    /// Works on blob heads, each holding several stored versions; one version is active.
    /// </summary>
    public interface IFileManagementService
    {
        /// <summary>
        /// path is the target folder and filename the new entry within it.
        /// </summary>
        Task<ResponseResult> UploadFileAsync(string path, string filename, Stream filestream);
        /// <summary>
        /// Files can be chosen by head id, by full path, or by both.
        /// </summary>
        Task<FileManagementDownloadResult> DownloadAsync(List<long> blobHeadIds, List<string> fullPaths);
        Task<ResponseResult> DeleteFilesAsync(List<long> blobHeadIds);
        Task<ResponseResult> ListFilesAsync(string prefix);
        /// <summary>
        /// Lists files for a user group identified by its key rather than by the session.
        /// </summary>
        Task<ResponseResult> ListFilesAsync(string userGroupKey, string prefix);
        Task<ResponseResult> GetHierarchyAsync();
        Task<ResponseResult> SearchFilesAsync(string prefix, string searchString, bool caseSensitive);
        /// <summary>
        /// With overwrite off, an existing file of the same name at the destination is not
        /// replaced.
        /// </summary>
        Task<ResponseResult> CopyFilesAsync(string destination, List<long> blobHeadIds, List<string> fullPaths, bool overwrite);
        Task<ResponseResult> MoveFilesAsync(string destination, List<long> blobHeadIds, bool overwrite);
        Task<ResponseResult> RenameFileAsync(long blobHeadId, string newName);
        Task<ResponseResult> CreateDirectoryAsync(string path, string dirName);
        Task<ResponseResult> GetDetailsAsync(long blobHeadId);
        Task<ResponseResult> GetFileVersionsAsync(long blobHeadId);
        /// <summary>
        /// Makes this version the one returned by normal downloads of its head.
        /// </summary>
        Task<ResponseResult> SetFileActiveVersionAsync(long versionId);
        Task<ResponseResult> DeleteFileVersionAsync(long versionId);
        /// <summary>
        /// blobId is a version id; the result compares it with another version of the same file.
        /// </summary>
        Task<ResponseResult> GetVersionDifferenceAsync(long blobId);
        Task<ResponseResult> GetDiskUsageAsync();
        Task<FileManagementDownloadResult> DownloadFileVersionAsync(long blobId);
        Task<ResponseResult> GetActiveBoxesAsync();
        /// <summary>
        /// Thumbnails are read from a specific version, so both head and version ids are needed.
        /// </summary>
        Task<byte[]> GetPbmxThumbnailAsync(long blobHeadId, long blobId);
        Task<byte[]> GetImagePreviewAsync(long blobHeadId, long blobId);
        /// <summary>
        /// Removes the oldest versions of a head beyond the configured version limit.
        /// </summary>
        Task DeleteLimitExceedingVersions(FileManagementBlobHead head);

        /// <summary>
        /// Returns the filename by userGroupKey and headId.
        /// For filerepo api.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="headId"></param>
        /// <returns>the name or null if no blob exists</returns>
        Task<string> GetFileNameByUserGroupKeyAsync(string userGroupKey, long headId);

        /// <summary>
        /// Uploads a file by userGroupKey. For filerepo api.
        /// </summary>
        /// <param name="groupKey"></param>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        /// <param name="username"></param>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        Task<ResponseResult> UploadFileByUserGroupKeyAsync(string groupKey, string path, string filename, string username, Stream fileStream);

        /// <summary>
        /// Downloads a file by a path + name by userGroupKey. For filerepo api.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="fullPath"></param>
        Task<byte[]> DownloadFileByUserGroupKeyAsync(string userGroupKey, string fullPath);

        /// <summary>
        /// Downloads a file by a headId by userGroupKey. For filerepo api.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="headId"></param>
        /// <returns></returns>
        Task<byte[]> DownloadFileByUserGroupKeyAsync(string userGroupKey, long headId);

        /// <summary>
        /// Returns the list of files by userGroupKey. For filerepo api.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        Task<ResponseResult> ListAccessableFilesByUserGroupKeyAsync(string userGroupKey, string path);

        /// <summary>
        /// Returns the single file by headId and userGroupKey, for api/files-repo.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="headId"></param>
        /// <returns></returns>
        Task<ResponseResult> GetFileByUserGroupKeyAsync(string userGroupKey, long headId);

        /// <summary>
        /// Deletes a file by headId by userGroupKey. For filerepo api.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="headId"></param>
        /// <returns></returns>
        Task<ResponseResult> DeleteFileByUserGroupKeyAsync(string userGroupKey, long headId);

        /// <summary>
        /// Creates a new file. For backend api.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="path"></param>
        /// <param name="filename"></param>
        /// <param name="username"></param>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        Task<ResponseResult> CreateFileByUserGroupKeyAsync(string userGroupKey, string path, string filename, string username, Stream fileStream);

        /// <summary>
        /// Updates a single file by headId and userGroupId. For backend api.
        /// </summary>
        /// <param name="userGroupKey"></param>
        /// <param name="username"></param>
        /// <param name="filename"></param>
        /// <param name="headId"></param>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        Task<ResponseResult> UpdateFileByUserGroupKeyAsync(string userGroupKey, string username, string filename, long headId, Stream fileStream);


        /// <summary>
        /// Return pbmx thumbnail based on path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <param name="userGroupKey"></param>
        /// <returns></returns>
        Task<byte[]> GetPbmxThumbnailByUserGroupKeyAsync(string path, string name, string userGroupKey);
    }
}
