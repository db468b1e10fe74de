/*
 * Resolves package paths and passes every read, write and cache call straight to FileHelper. Only
 * ConvertToLocalPath has logic of its own: it swaps the package prefix for a local app-data
 * folder, and which folder depends on whether a flow folder is set.
 */
using System.Threading.Tasks;
using Obdenix.Common;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Obdenix.Runtime;

namespace Obdenix.HUB.RuntimeWrapper.Core;

internal class FileManager : IFileManager
{
    public string ConvertToLocalPath(string path)
    {
        var obdenixId = RuntimeApplicationData.ObdenixId;
        // A flow's package files lie in the flow's folder, which ms-appdata:///Local/ stands for in a flow (UriSchemeHelper).
        var packageFolder = string.IsNullOrEmpty(RuntimeApplicationData.FlowFolder) ? StringExtensions.ReplaceWith("ms-appdata:///Local/{0}/{1}/", "Obdenixs", obdenixId) : "ms-appdata:///Local/";
        return
            path
                .GetOrThrowIfNull("path")
                .ReplaceCaseInsensitive("ts-pbmxdata://", packageFolder);
    }

    public void CreateFile(string path, string content)
    {
        FileHelper.CreateFile(path, content);
    }

    public void CreateFileFromBytes(string path, byte[] content)
    {
        FileHelper.CreateFile(path, content);
    }

    public Task<byte[]> LoadBytesFromFileAsync(string source, string id)
    {
        return FileHelper.LoadBytesFromFileAsync(source, id);
    }

    public Task<byte[]> ReadFileAsync(string path)
    {
        return FileHelper.ReadFileAsync(path);
    }

    public Task<string> SaveFileToLocalCacheAsync(string fileName, byte[] content)
    {
        return FileHelper.SaveFileToLocalCacheAsync(fileName, content);
    }
}
