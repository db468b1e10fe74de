/*
 * Opens the bundled Runtime.7z next to the running executable as a read-only stream, logging its
 * path, or throws FileNotFoundException when it is absent; the caller owns and disposes the
 * stream.
 */
using System;
using System.IO;

namespace Obdenix.Runtime.UiSetup.Services
{
    static class PayloadHelper
    {
        private const string ArchiveFileName = "Runtime.7z";

        public static Stream OpenPayloadStream()
        {
            // BaseDirectory is used rather than the current directory, so the lookup does not
            // depend on where setup was launched from.
            string payloadPath = Path.Combine(AppContext.BaseDirectory, ArchiveFileName);

            if (File.Exists(payloadPath))
            {
                LogService.Log("Reading archive from: " + payloadPath);
                // FileShare.Read lets other readers open the archive meanwhile but blocks writers.
                return new FileStream(payloadPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            throw new FileNotFoundException(
                $"Archive not found: {payloadPath}. Ensure Runtime.7z is included as Content in the csproj and exists at build time.");
        }
    }
}
