using System;
using System.IO;

namespace Obdenix.Designer.Setup.Services
{
    /// <summary>
    /// Helper class to locate the 7z archive payload in the application directory.
    /// For Designer: archive is Designer.7z.
    /// </summary>
    internal static class PayloadHelper
    {
        /// <summary>
        /// Looked up only next to the executable; no other location is tried.
        /// </summary>
        private const string ArchiveFileName = "Designer.7z";

        /// <summary>
        /// Opens a stream to the 7z archive located next to the EXE.
        /// Throws if the archive does not exist.
        /// </summary>
        public static Stream OpenPayloadStream()
        {
            // Try to find the 7z file relative to the current executable / app directory
            var exeDir = AppContext.BaseDirectory;
            var archivePath = Path.Combine(exeDir, ArchiveFileName);

            if (File.Exists(archivePath))
            {
                LogService.Log($"Reading archive from: {archivePath}");
                // FileShare.Read lets other readers open the archive at the same time. The caller
                // owns the stream and must dispose it.
                return new FileStream(archivePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            // A missing archive is an exception, not a null stream.
            throw new FileNotFoundException($"Archive not found: {archivePath}. Ensure Designer.7z is included as Content in the csproj and exists at build time.");
        }
    }
}
