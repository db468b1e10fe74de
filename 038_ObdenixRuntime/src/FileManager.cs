/*
 * Implements IFileManager: ConvertToLocalPath maps data URIs to app-data paths, and the other
 * methods forward unchanged to the static FileHelper.
 */
namespace Obdenix.Runtime
{
    internal class FileManager : IFileManager
    {
        public string ConvertToLocalPath(string path)
        {
            var preview = App.Preview;
            var id = RuntimePage.Current.ViewerEngine.ObdenixID;
            return path
                .GetOrThrowIfNull(nameof(path))
                .ReplaceCaseInsensitive("ts-pbmxdata://", "ms-appdata:///Local/{0}/{1}/".ReplaceWith(preview ? "Previews" : "Obdenixs", id));
        }

        public void CreateFile(string path, string content)
        {
            FileHelper.CreateFile(path, content);
        }

        public void CreateFileFromBytes(string path, byte[] content)
        {
            // Byte content goes to the same FileHelper.CreateFile name as text content, through
            // its byte-array overload.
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
}
