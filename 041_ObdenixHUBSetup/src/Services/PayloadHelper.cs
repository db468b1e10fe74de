using System;
using System.IO;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Provides access to the per-installer 7z blob shipped as a file (HubPayload.7z) next to
    /// the executable.
    /// </summary>
    internal static class PayloadHelper
    {
        public const string PayloadFileName = "HubPayload.7z";

        /// <summary>
        /// Resolved from AppContext.BaseDirectory rather than the working directory, which differs
        /// when the installer is started from elsewhere.
        /// </summary>
        public static string PayloadPath => Path.Combine(AppContext.BaseDirectory, PayloadFileName);

        public static bool PayloadExists() => File.Exists(PayloadPath);

        /// <summary>
        /// Cheap fingerprint of what this installer ships in <see cref="PayloadPath"/> — size and
        /// write time, no hashing of a payload that may sit on a network share. A changed
        /// fingerprint tells a rebuilt payload apart from the one a previous run staged.
        /// </summary>
        public static string StagingFingerprint()
        {
            try
            {
                var info = new FileInfo(PayloadPath);
                // Example: a 1048576-byte file gives "1048576:<ticks>"; a touched or resized
                // payload changes it.
                return info.Exists
                    ? $"{info.Length}:{info.LastWriteTimeUtc.Ticks}"
                    : "payload-missing";
            }
            catch
            {
                return "payload-unreadable";
            }
        }

        /// <summary>
        /// Opens the per-installer 7z blob for extraction (read-only). Throws
        /// <see cref="FileNotFoundException"/> when the build didn't ship a payload.
        /// </summary>
        public static Stream OpenPayloadStream()
        {
            var path = PayloadPath;
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(
                    $"Installer payload '{PayloadFileName}' not found next to the executable. " +
                    "This is a packaging error — the CI step that builds HubPayload.7z must run before publishing.",
                    path);
            }

            // FileShare.Read lets other readers, such as a concurrent fingerprint check, open the
            // file too.
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
