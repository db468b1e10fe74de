/*
 * Declares file operations: loading bytes by source and ID, reading a path, creating files from
 * text or bytes, caching bytes locally and converting paths to local form.
 */
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public interface IFileManager
    {
        Task<byte[]> LoadBytesFromFileAsync(string source, string id);

        Task<byte[]> ReadFileAsync(string path);

        void CreateFile(string path, string content);

        void CreateFileFromBytes(string path, byte[] content);

        Task<string> SaveFileToLocalCacheAsync(string fileName, byte[] content);

        string ConvertToLocalPath(string path);
    }
}
