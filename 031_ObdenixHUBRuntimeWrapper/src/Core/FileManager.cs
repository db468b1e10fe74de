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
        return
            path
                .GetOrThrowIfNull("path")
                .ReplaceCaseInsensitive("ts-pbmxdata://", StringExtensions.ReplaceWith("ms-appdata:///Local/{0}/{1}/", "Obdenixs", obdenixId));
    }

    /// <summary>
    /// Plain delegations to FileHelper; no path conversion is done here.
    /// </summary>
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
