/*
 * Implements the file storage contract with members that do no work: every method throws
 * NotImplementedException as soon as it is called, so nothing is ever saved, loaded, copied,
 * versioned or deleted.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeFileManagementStorageService : IFileManagementStorageService
{
    /// <summary>
    /// These bodies are expression-bodied throws, not async methods, so the exception escapes the
    /// call itself instead of surfacing later from an awaited Task.
    /// </summary>
    public Task<string> SaveFileAsync(string filename, Stream data, bool newFile = true) =>
        throw new NotImplementedException();

    public Task<byte[]> LoadFileAsync(string uniqueName) => throw new NotImplementedException();

    public Task DeleteFileAsync(string uniqueName) => throw new NotImplementedException();

    public Task DeleteFilesAsync(List<string> files) => throw new NotImplementedException();

    public Task CopyFileAsync(FileManagementBlobHead blobHead) => throw new NotImplementedException();

    public Task<byte[]> LoadVersionAsync(string uniqueName, string versionHash) =>
        throw new NotImplementedException();

    public Task DeleteVersionAsync(string uniqueName, string versionHash) => throw new NotImplementedException();

    public Task<string> SetVersionActiveAsync(string uniqueName, string versionHash) =>
        throw new NotImplementedException();

    public Task AddCompanyContainerAsync() => throw new NotImplementedException();

    public Task DeleteCompanyContainerAsync(int organizationId) => throw new NotImplementedException();

    public Task RemoveFilesWithoutReference() => throw new NotImplementedException();

    public Task<long> GetContainerSize(int orgId) => throw new NotImplementedException();

    /// <summary>
    /// Unlike the other members this one returns void, so the throw reaches the caller directly
    /// with no Task involved.
    /// </summary>
    public void MoveFileStorageAsync(string oldPath, string newPath) => throw new NotImplementedException();
}
