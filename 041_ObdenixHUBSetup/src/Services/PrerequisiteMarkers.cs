using System;
using System.IO;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Marker files through which an installation records the prerequisites this installer
    /// provisioned for it — the <c>.NET Hosting Bundle</c>, the
    /// <c>Microsoft Windows Desktop Runtime</c> and the SQL login — so that its uninstaller
    /// can offer to remove them.
    /// </summary>
    internal static class PrerequisiteMarkers
    {
        /// The file names of the hosting-bundle, Desktop Runtime and SQL login markers.
        public const string HostingBundle = ".hostingbundle-installed";
        /// <summary>
        /// Markers are only ever checked by name; the content is for a person reading the file.
        /// </summary>
        public const string DesktopRuntime = ".desktopruntime-installed";
        public const string DatabaseLogin = ".dblogin-created";

        /// <summary>Whether <paramref name="markerDirectory"/> contains the named marker. Never throws.</summary>
        public static bool Exists(string markerDirectory, string markerName)
        {
            // Empty inputs return false instead of combining into a path relative to the working
            // directory.
            if (string.IsNullOrEmpty(markerDirectory) || string.IsNullOrEmpty(markerName))
            {
                return false;
            }

            try
            {
                return File.Exists(Path.Combine(markerDirectory, markerName));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The SQL login a marker records, when the marker is readable; otherwise empty.</summary>
        public static string ReadDatabaseLogin(string markerDirectory)
        {
            if (string.IsNullOrEmpty(markerDirectory))
            {
                return string.Empty;
            }

            try
            {
                var path = Path.Combine(markerDirectory, DatabaseLogin);
                if (!File.Exists(path))
                {
                    return string.Empty;
                }

                // The login is the first non-blank line, matching DatabaseLoginContent, which
                // writes it first.
                foreach (var line in File.ReadAllLines(path))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        return line.Trim();
                    }
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The login must stay on the first line; ReadDatabaseLogin reads only that.
        /// </summary>
        public static string DatabaseLoginContent(string login) =>
            login + Environment.NewLine +
            "The SQL Server login above was created by Obdenix Hub Setup for this installation. " +
            "Its removal is preselected in this installation's uninstaller." + Environment.NewLine;

        public static string Content(string prerequisite) =>
            "Installed by Obdenix Hub Setup because it was missing on this machine. " +
            "Its removal is offered by this installation's uninstaller. " +
            $"Prerequisite: {prerequisite}" + Environment.NewLine;
    }
}
