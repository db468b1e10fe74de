using System;
using System.IO;

namespace Obdenix.HUB.Setup.Services
{
    internal static class DefaultPaths
    {
        /// <summary>
        /// Install locations used before the Program Files defaults.
        /// </summary>
        public const string LegacyHubDefaultPath    = @"C:\inetpub\ObdenixHub";
        public const string LegacyApiDefaultPath    = @"C:\inetpub\ObdenixHubApi";

        /// <summary>
        /// The 64-bit Program Files folder. Not <see cref="Environment.SpecialFolder.ProgramFiles"/>:
        /// in a 32-bit process on a 64-bit Windows that resolves %ProgramFiles(x86)% and would
        /// default every install into "Program Files (x86)". ProgramW6432 is set on every 64-bit
        /// operating system, whatever the bitness of the process reading it; the fallback keeps
        /// a 32-bit Windows working.
        /// </summary>
        private static string ProgramFiles()
        {
            var programW6432 = Environment.GetEnvironmentVariable("ProgramW6432");
            return string.IsNullOrEmpty(programW6432)
                 ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                 : programW6432;
        }

        /// <summary>
        /// Resolved once when the class is first used; later changes to the environment are not
        /// seen.
        /// </summary>
        public static string DefaultHubInstallPath { get; } =
            Path.Combine(ProgramFiles(), "Obdenix", "ObdenixHub");

        public static string DefaultApiInstallPath { get; } =
            Path.Combine(ProgramFiles(), "Obdenix", "ObdenixHubApi");

        /// <summary>
        /// CommonApplicationData is usually C:\ProgramData, giving C:\ProgramData\Obdenix.
        /// </summary>
        public static string DefaultDataRoot { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obdenix");
    }
}
