/*
 * Stores files in a root folder read from the FileStorageRoot setting. Next to each working file
 * it keeps a zip archive with the same base name and the .pbvar extension, whose entries hold
 * saved versions named by the lowercase hex SHA-1 of their content. Most public methods resolve
 * the root with GetPathAsync, build paths with GetFilePath, and hold a per-name semaphore from
 * Lock until Unlock in a finally block, so operations on one name take turns across all service
 * instances. Saving adds the content to the archive before overwriting the working file, and
 * restoring a version copies an entry back over it.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.Exceptions;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Obdenix.HUB.BLL.Services
{
    public class FileManagementStorageService : IFileManagementStorageService
    {
        /// <summary>
        /// Static so that every instance of the service shares one semaphore per name. An entry
        /// exists only while someone holds or waits for that name.
        /// </summary>
        private static ConcurrentDictionary<string, SemaphoreSlim> _fileLocks = new ConcurrentDictionary<string, SemaphoreSlim>();
        /// <summary>
        /// Counts, per name, the callers that have entered Lock but not yet acquired the semaphore.
        /// Unlock reads it to decide whether the semaphore can be removed. It is read and written
        /// only under _lock.
        /// </summary>
        private static Dictionary<string, int> _waitingTasks = new Dictionary<string, int>();
        /// <summary>
        /// Guards _waitingTasks and the remove-and-dispose step in Unlock. MoveFileStorageAsync
        /// also holds it for a whole move, which stalls Lock and Unlock but not operations already
        /// holding a file semaphore.
        /// </summary>
        private static object _lock = new object();

        private readonly IAuthSessionService _session;
        private readonly IObdenixHUBDatabase _obdenixDatabase;

        private readonly string archiveFileExtension = ".pbvar";

        public FileManagementStorageService(IAuthSessionService session, IObdenixHUBDatabase db)
        {
            _session = session;
            _obdenixDatabase = db;
        }

        public async Task DeleteFileAsync(string uniqueName)
        {
            Lock(uniqueName);
            try
            {
                // The root comes back as a full directory name and is joined to names by plain
                // concatenation, so it is expected to end with a directory separator.
                string path = await GetPathAsync();
                string filePath = GetFilePath(path, uniqueName);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // The archive name is joined to the root directly rather than through GetFilePath,
                // so it gets no directory check.
                string archivePath = Path.GetFileNameWithoutExtension(uniqueName) + archiveFileExtension;

                if (File.Exists(path + archivePath))
                {
                    File.Delete(path + archivePath);
                }
            }
            finally
            {
                Unlock(uniqueName);
            }
        }

        public async Task DeleteFilesAsync(List<string> files)
        {
            // The root is resolved once for the whole list. Each name is then locked and deleted
            // on its own, so an exception partway leaves the earlier names already deleted.
            string path = await GetPathAsync();

            foreach (var file in files)
            {
                Lock(file);
                try
                {
                    string filePath = GetFilePath(path, file);

                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    string archivePath = Path.GetFileNameWithoutExtension(file) + archiveFileExtension;

                    if (File.Exists(path + archivePath))
                    {
                        File.Delete(path + archivePath);
                    }
                }
                finally
                {
                    Unlock(file);
                }
            }
        }

        /// <summary>
        /// Takes no lock, so it can read a file while a save or version restore is rewriting it.
        /// </summary>
        public async Task<byte[]> LoadFileAsync(string uniqueName)
        {
            using (FileStream fs = System.IO.File.OpenRead(GetFilePath(await GetPathAsync(), uniqueName)))
            using (BinaryReader reader = new BinaryReader(fs))
            {
                // The length is cast to int. A file of 2 GB or more gives a negative count, and
                // ReadBytes throws.
                return reader.ReadBytes((int)fs.Length);
            }
        }

        /// <param name="newFile">True if a unique name has to be generated</param>
        public async Task<string> SaveFileAsync(string filename, Stream data, bool newFile = true)
        {
            // The lock is taken on the name passed in, which for a new file is not the
            // GUID-suffixed name actually written.
            Lock(filename);
            string actualFileName = filename;
            try
            {
                string path = await GetPathAsync();
                string filePath;

                if (newFile)
                {
                    // For example, "report.pdf" becomes "report_<guid>.pdf", and its archive
                    // becomes "report_<guid>.pbvar".
                    actualFileName = $"{Path.GetFileNameWithoutExtension(filename)}_{Guid.NewGuid()}{Path.GetExtension(filename)}";
                    filePath = GetFilePath(path, actualFileName);
                    AddFileToNewArchiveAsync(path, actualFileName, data);
                }
                else
                {
                    filePath = GetFilePath(path, actualFileName);
                    AddFileToArchiveAsync(path, actualFileName, data);
                }

                // OpenWrite neither truncates nor creates anew, so SetLength(0) drops leftover
                // bytes when the new content is shorter. Hashing and archiving have already read
                // the stream, which is why it is rewound before copying. The stream must be
                // seekable.
                using (FileStream writer = System.IO.File.OpenWrite(filePath))
                {
                    writer.SetLength(0);
                    data.Position = 0;
                    data.CopyTo(writer);
                }
            }
            finally
            {
                Unlock(filename);
            }
            return actualFileName;
        }

        public async Task CopyFileAsync(FileManagementBlobHead blobHead)
        {
            // The copy's name is built from the display Filename rather than from the stored name,
            // so the copy gets a fresh GUID suffix.
            string uniqueName = blobHead.UniqueNameOnDisk;
            string filename = blobHead.Filename;

            Lock(uniqueName);
            string copyName;
            try
            {
                string path = await GetPathAsync();

                string archiveName = Path.GetFileNameWithoutExtension(uniqueName) + archiveFileExtension;
                copyName = $"{Path.GetFileNameWithoutExtension(filename)}_{Guid.NewGuid()}{Path.GetExtension(filename)}";
                string copyArchiveName = Path.GetFileNameWithoutExtension(copyName) + archiveFileExtension;

                using (FileStream reader = System.IO.File.OpenRead(GetFilePath(path, uniqueName)))
                using (FileStream writer = System.IO.File.OpenWrite(GetFilePath(path, copyName)))
                {
                    reader.CopyTo(writer);
                }

                // The archive is copied as well, so the copy keeps the full version history.
                using (FileStream reader = System.IO.File.OpenRead(path + archiveName))
                using (FileStream writer = System.IO.File.OpenWrite(path + copyArchiveName))
                {
                    reader.CopyTo(writer);
                }
            }
            finally
            {
                Unlock(uniqueName);
            }

            // Only the in-memory head is updated, after the lock is released; storing the new name
            // is left to the caller.
            blobHead.UniqueNameOnDisk = copyName;
        }

        public async Task<byte[]> LoadVersionAsync(string uniqueName, string versionHash)
        {
            Lock(uniqueName);
            byte[] result = Array.Empty<byte>();
            try
            {
                string path = await GetPathAsync();
                string archivePath = Path.GetFileNameWithoutExtension(uniqueName) + archiveFileExtension;

                // The archive is opened in Update mode because entry streams opened that way are
                // seekable. Setting Position and reading Length would throw on a read-only entry
                // stream. If no entry has the given hash, GetEntry returns null and the Open call
                // throws.
                using (ZipArchive archive = ZipFile.Open(path + archivePath, ZipArchiveMode.Update))
                using (Stream stream = archive.GetEntry(versionHash).Open())
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    stream.Position = 0;
                    result = reader.ReadBytes((int)stream.Length);
                }
            }
            finally
            {
                Unlock(uniqueName);
            }

            return result;
        }

        public async Task DeleteVersionAsync(string uniqueName, string versionHash)
        {
            Lock(uniqueName);
            try
            {
                string path = await GetPathAsync();
                string archivePath = Path.GetFileNameWithoutExtension(uniqueName) + archiveFileExtension;

                using (ZipArchive archive = ZipFile.Open(path + archivePath, ZipArchiveMode.Update))
                {
                    // Removes only the archive entry; the working file is left as it is, even when
                    // the deleted version is the active one.
                    archive.GetEntry(versionHash).Delete();
                }
            }
            finally
            {
                Unlock(uniqueName);
            }
        }

        public async Task<string> SetVersionActiveAsync(string uniqueName, string versionHash)
        {
            Lock(uniqueName);
            try
            {
                string path = await GetPathAsync();
                string archivePath = Path.GetFileNameWithoutExtension(uniqueName) + archiveFileExtension;
                string filePath = GetFilePath(path, uniqueName);

                // Replaces the working file's content with the chosen archived version, truncating
                // first because OpenWrite keeps the old length. The archive itself is not changed.
                using (ZipArchive archive = ZipFile.Open(path + archivePath, ZipArchiveMode.Update))
                using (Stream stream = archive.GetEntry(versionHash).Open())
                using (FileStream writer = System.IO.File.OpenWrite(filePath))
                {
                    writer.SetLength(0);
                    stream.Position = 0;
                    stream.CopyTo(writer);
                }
            }
            finally
            {
                Unlock(uniqueName);
            }
            // The result is always an empty string.
            return "";
        }

        /// <summary>
        /// Runs synchronously under the global monitor. Every file under the old folder, including
        /// files in subfolders, is moved flat into the top of the new folder. A file whose name
        /// already exists there stays where it is.
        /// </summary>
        public void MoveFileStorageAsync(string oldPath, string newPath)
        {
            lock (_lock)
            {
                DirectoryInfo newFilePath = new DirectoryInfo(newPath);
                DirectoryInfo oldFilePath = new DirectoryInfo(oldPath);
                // A relative path is resolved against the application base directory, the same way
                // GetPathAsync resolves the root.
                if (!Path.IsPathFullyQualified(newPath))
                {
                    newFilePath = new DirectoryInfo(Path.Join(AppDomain.CurrentDomain.BaseDirectory, newPath));
                }

                if (!Path.IsPathFullyQualified(oldPath))
                {
                    oldFilePath = new DirectoryInfo(Path.Join(AppDomain.CurrentDomain.BaseDirectory, oldPath));
                }

                // Separators are trimmed and case is ignored, so "D:\Store\" and "d:\store" count
                // as the same folder, and nothing is moved.
                if (string.Equals(newFilePath.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), oldFilePath.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    // Paths are identical.
                    return;
                }

                if (!newFilePath.Exists)
                {
                    newFilePath.Create();
                }
                // The file list is fetched fully before any move. When the new folder lies inside
                // the old one, its own files are listed too, but they are skipped because their
                // target already exists.
                foreach (var file in Directory.GetFiles(oldFilePath.FullName, "*.*", SearchOption.AllDirectories).ToList())
                {
                    var fileInfo = new FileInfo(file);
                    if (!new FileInfo(Path.Join(newFilePath.FullName, fileInfo.Name)).Exists)
                    {
                        fileInfo.MoveTo(Path.Join(newFilePath.FullName, fileInfo.Name));
                    }
                }
                // The old folder is deleted only when the new folder is not inside it, since
                // deleting it would also remove the destination, and when no skipped files remain in it.
                if (!IsSubdirectory(oldFilePath, newFilePath) && !Directory.EnumerateFiles(oldFilePath.FullName, "*", SearchOption.AllDirectories).Any()) oldFilePath.Delete(true);
            }
        }

        private async Task<string> GetPathAsync()
        {
            // If no row is named FileStorageRoot, FirstOrDefaultAsync yields null and reading
            // SettingValue throws a NullReferenceException, not a FileManagementException.
            Setting setting = await _obdenixDatabase.Settings.FirstOrDefaultAsync(s => s.SettingName == "FileStorageRoot");
            string path = setting.SettingValue;

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new FileManagementException("Storage not initialized. Set a storage root path in the settings.");
            }

            DirectoryInfo directory = new DirectoryInfo(path);
            if (!Path.IsPathFullyQualified(path))
            {
                directory = new DirectoryInfo(Path.Join(AppDomain.CurrentDomain.BaseDirectory, path));
            }
            if (!directory.Exists)
            {
                directory.Create();
            }

            return directory.FullName;
        }

        /// <summary>
        /// Rejects any name that does not resolve to a file directly inside the storage folder.
        /// With root "C:\store\", the name "..\x.txt" resolves into "C:\", and "sub\a.txt" resolves
        /// into "C:\store\sub". Neither matches "C:\store", the folder that "C:\store\_" resolves
        /// into, so both throw.
        /// </summary>
        private static string GetFilePath(string path, string name)
        {
            string fullPath = Path.GetFullPath(path + name);
            string storageDirectory = Path.GetDirectoryName(Path.GetFullPath(path + "_"));

            if (!string.Equals(Path.GetDirectoryName(fullPath), storageDirectory, StringComparison.Ordinal))
            {
                throw new FileManagementException("Invalid file name.");
            }

            return fullPath;
        }

        /// <summary>
        /// ZipFile.Open in Update mode edits the archive in place, adding an entry alongside the
        /// existing versions.
        /// </summary>
        private void AddFileToArchiveAsync(string path, string filename, Stream data)
        {
            string archiveFileName = Path.GetFileNameWithoutExtension(filename) + archiveFileExtension;

            using (ZipArchive archive = ZipFile.Open($"{path}{archiveFileName}", ZipArchiveMode.Update))
            {
                AddToArchive(data, archive);
            }
        }

        private void AddFileToNewArchiveAsync(string path, string filename, Stream data)
        {
            string archiveFileName = Path.GetFileNameWithoutExtension(filename) + archiveFileExtension;

            // The archive is built in memory with leaveOpen set to true. Disposing the ZipArchive
            // writes the zip's central directory while the memory stream stays usable for copying
            // to disk.
            using (MemoryStream archiveMemoryStream = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(archiveMemoryStream, ZipArchiveMode.Create, true))
                {
                    AddToArchive(data, archive);
                }

                using (FileStream archiveStream = System.IO.File.OpenWrite(path + archiveFileName))
                {
                    archiveMemoryStream.Position = 0;
                    archiveMemoryStream.CopyTo(archiveStream);
                }
            }
        }

        private void AddToArchive(Stream data, ZipArchive archive)
        {
            // The hash is taken first because it names the entry. ComputeHash reads from the
            // stream's current position to its end, so the stream is rewound before the content is
            // copied into the entry.
            string versionHash = GetFileVersionHash(data);
            using (Stream entryStream = archive.CreateEntry(versionHash, CompressionLevel.Optimal).Open())
            {
                data.Position = 0;
                data.CopyTo(entryStream);
            }
        }

        private string GetFileVersionHash(Stream data)
        {
            string versionHash;

            using (var hasher = SHA1.Create())
            {
                // Each byte becomes two hex digits, so the name is 40 lowercase characters long.
                versionHash = String.Concat(hasher.ComputeHash(data).Select(b => b.ToString("X2"))).ToLower();
            }

            return versionHash;
        }

        private void Lock(string uniqueName)
        {
            lock (_lock)
            {
                // The waiting count is raised before Wait so that a concurrent Unlock sees this
                // caller and keeps the semaphore instead of disposing it.
                if (!_waitingTasks.TryAdd(uniqueName, 1))
                {
                    _waitingTasks[uniqueName]++;
                }
            }
            // A SemaphoreSlim is used because, unlike a monitor, it can be released on another
            // thread. The async callers may resume on a different thread after awaiting
            // GetPathAsync. Wait blocks the calling thread until the holder releases.
            _fileLocks.GetOrAdd(uniqueName, _ => new SemaphoreSlim(1, 1)).Wait();
            lock (_lock)
            {
                _waitingTasks[uniqueName]--;
            }
        }
        private void Unlock(string uniqueName)
        {
            _fileLocks[uniqueName].Release();

            lock (_lock)
            {
                // The semaphore is removed only when no caller is between entering Lock and
                // acquiring it, and when its count shows it is free. Otherwise the next caller
                // reuses it.
                if (_waitingTasks[uniqueName] == 0 && _fileLocks[uniqueName].CurrentCount != 0)
                {
                    _fileLocks.Remove(uniqueName, out var fileLock);
                    fileLock?.Dispose();
                }
            }
        }
        private bool IsSubdirectory(DirectoryInfo dir, DirectoryInfo subdir)
        {
            while (subdir.Parent != null)
            {
                // The match needs the ancestor's name plus a backslash to equal dir.FullName. For
                // example, with dir "C:\data\" and subdir "C:\data\new", the parent "C:\data" plus
                // "\" matches, so the result is true.
                if (subdir.Parent.FullName + "\\" == dir.FullName)
                {
                    return true;
                }
                subdir = subdir.Parent;
            }
            return false;
        }
    }
}
