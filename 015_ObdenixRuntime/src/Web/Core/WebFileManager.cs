using Obdenix.Runtime;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Reads project files from the extracted Web project directory and translates
    /// <c>ts-pbmxdata://</c> URLs to local paths.
    /// </summary>
    internal sealed class WebFileManager : IFileManager
    {
        private PbmxPackage _project;

        public WebFileManager(PbmxPackage package)
        {
            _project = package;
        }

        public string ConvertToLocalPath(string path)
        {
            path.ThrowIfNull(nameof(path));
            return path.ReplaceCaseInsensitive("ts-pbmxdata://", _project.FolderPath.TrimEnd('\\', '/') + "/");
        }

        public void CreateFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        public void CreateFileFromBytes(string path, byte[] content)
        {
            File.WriteAllBytes(path, content);
        }

        public Task<byte[]> LoadBytesFromFileAsync(string source, string id)
        {
            // The id argument is not used; only the converted source path is read.
            return File.ReadAllBytesAsync(ConvertToLocalPath(source));
        }

        public Task<byte[]> ReadFileAsync(string path)
        {
            return File.ReadAllBytesAsync(ConvertToLocalPath(path));
        }

        public async Task<string> SaveFileToLocalCacheAsync(string fileName, byte[] content)
        {
            var cacheRoot = System.IO.Path.Combine(_project.FolderPath, "Cache");
            Directory.CreateDirectory(cacheRoot);
            // Files land in a Cache folder under the project folder, and a repeated name
            // overwrites the earlier file.
            var filePath = System.IO.Path.Combine(cacheRoot, fileName);
            await File.WriteAllBytesAsync(filePath, content);
            return filePath;
        }
    }
}
