/*
 * Reads whole files into byte arrays and writes text or bytes to disk, creating any missing parent
 * folder first. The string-based loader turns a source into a local path through UriSchemeHelper,
 * using the second identifier. It returns null when no file exists there and otherwise hands the
 * file to the FileInfo overload. Reads open with FileShare.ReadWrite, so a file another process
 * holds open for writing can still be read. Writes use FileMode.Create, so existing content is
 * replaced. SaveFileToLocalCacheAsync writes into one fixed cache folder and returns the full path
 * it wrote.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Obdenix.Common;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    internal static class FileHelper
    {
        /// <summary>
        /// Loads the bytes.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="preakboardID">The platform identifier.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">source
        /// or
        /// preakboardID</exception>
        public static async Task<byte[]> LoadBytesFromFileAsync(string source, string preakboardID)
        {
            // Both inputs are validated before any path is built from them.
            source.ThrowIfNullOrWhiteSpace(nameof(source));
            preakboardID.ThrowIfNullOrWhiteSpace(nameof(preakboardID));

            var fileInfo = new FileInfo(UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolder(source, preakboardID));
            if (fileInfo.Exists)
            {
                return await LoadBytesFromFileAsync(fileInfo)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

            // A missing file yields null, while an existing empty file yields a zero-length array,
            // so callers must tell the two apart.
            return null;
        }

        /// <summary>
        /// Loads the bytes.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public static async Task<byte[]> LoadBytesFromFileAsync(FileInfo file)
        {
            using (var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The buffer is sized from the stream length at open time, so a 0-byte file gives
                // an empty array.
                var bytes = new byte[fileStream.Length];
                await fileStream.ReadAsync(bytes, offset: 0, (int)fileStream.Length)
                    .ConfigureAwait(continueOnCapturedContext: false);

                return bytes;
            }
        }

        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static async Task<byte[]> ReadFileAsync(string path)
        {
            byte[] binaryFile;
            using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Convert.ToInt32 throws OverflowException for a length above int.MaxValue rather
                // than wrapping to a negative size.
                var len = Convert.ToInt32(fs.Length);
                binaryFile = new byte[len];
                await fs.ReadAsync(binaryFile, 0, len)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

            return binaryFile;
        }

        public static void CreateFile(string path, string content)
        {
            var folder = Path.GetDirectoryName(path);
            // Path.GetDirectoryName returns an empty string or null for a bare file name or a root
            // path, and then no folder is created.
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // FileMode.Create truncates an existing file, and FileShare.Read lets other readers
            // open it while it is being written.
            using (var stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(content);
                writer.Flush();
            }
        }

        public static void CreateFile(string path, byte[] content)
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (var stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                // A null content array throws here, after the parent folder may already have been
                // created.
                stream.Write(content, 0, content.Length);
                stream.Flush();
            }
        }

        public static async Task<string> SaveFileToLocalCacheAsync(string fileName, byte[] content)
        {
            // The cache lives at a fixed machine-wide path, and that folder is created here if
            // it is absent.
            var localCacheDirectory = new DirectoryInfo(@"c:\ProgramData\Obdenix\LocalCache");
            localCacheDirectory.Create();
            // If fileName is a rooted path, Path.Combine returns it unchanged and the file is
            // written outside the cache folder.
            var file = new FileInfo(Path.Combine(localCacheDirectory.FullName, fileName));
            // Any earlier cached file with the same name is removed, so the new content fully
            // replaces it.
            if (file.Exists)
            {
                file.Delete();
            }

            using var fs = file.Create();
            await fs.WriteAsync(content, 0, content.Length).ConfigureAwait(continueOnCapturedContext: false);

            return file.FullName;
        }
    }
}
