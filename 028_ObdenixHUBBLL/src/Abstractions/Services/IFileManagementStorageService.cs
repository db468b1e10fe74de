/*
 * Declares raw storage for file-management blobs: saving a stream under a filename yields a
 * string, files are loaded or deleted by unique name, and versions are loaded, deleted or
 * activated by unique name plus version hash.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public interface IFileManagementStorageService
    {
        Task<string> SaveFileAsync(string filename, Stream data, bool newFile = true);
        Task<byte[]> LoadFileAsync(string uniqueName);
        Task DeleteFileAsync(string uniqueName);
        Task DeleteFilesAsync(List<string> files);
        Task CopyFileAsync(FileManagementBlobHead blobHead);
        Task<byte[]> LoadVersionAsync(string uniqueName, string versionHash);
        Task DeleteVersionAsync(string uniqueName, string versionHash);
        Task<string> SetVersionActiveAsync(string uniqueName, string versionHash);
        void MoveFileStorageAsync(string oldPath, string newPath);
    }
}
