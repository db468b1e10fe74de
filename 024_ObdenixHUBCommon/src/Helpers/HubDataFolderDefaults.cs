using System;
using System.IO;
using System.Linq;
using Serilog;

namespace Obdenix.HUB.Common.Helpers
{
    /// <summary>
    /// Resolves the on-disk folders the Hub writes to **outside** its Data folder
    /// (e.g. <c>C:\ProgramData\Obdenix\ObdenixHub\HubFileStorage\</c>, formerly the install folder).
    /// An explicitly configured folder always wins – these defaults only apply when the
    /// configuration does not name a folder at all.
    /// </summary>
    public static class HubDataFolderDefaults
    {
        public const string FileStorageFolderName = "HubFileStorage";
        public const string FlowsFolderName = "ObdenixHubFlows";
        public const string WebRuntimesFolderName = "ObdenixHubWebRuntimes";
        public const string BoxUpdateFolderName = "Update";

        /// <summary>The directory leaf every Hub version shares.</summary>
        private const string CanonicalLeaf = "ObdenixHub";

        /// <summary>
        /// Per-root marker file naming the install folder that owns that root.
        /// Written on first use, read on every later start — so a second installation
        /// on the same server never merges into the first one's runtime data.
        /// </summary>
        private const string OwnerMarkerFileName = "installation.owner";

        private static readonly object RootLock = new object();
        private static string _dataRoot;

        /// <summary>
        /// The fixed root for the Hub's data: <c>…\Obdenix\ObdenixHub\</c> or a numbered sibling.
        /// Each installation owns one distinct folder — the first one to claim
        /// <c>…\Obdenix\ObdenixHub\</c> keeps it, every other one gets its own sibling.
        /// </summary>
        public static string DataRoot
        {
            get
            {
                lock (RootLock)
                {
                    // The lock keeps concurrent first calls from claiming two roots; the root is
                    // resolved once per process.
                    return _dataRoot ?? (_dataRoot = ResolveDataRoot());
                }
            }
        }

        /// <summary>Server file storage (MediaFiles, remote files of a Obdenix Box).</summary>
        public static string FileStorageFolder => Resolve(FileStorageFolderName, trailingSeparator: true);

        /// <summary>Generated designer flow solutions.</summary>
        public static string FlowsFolder => Resolve(FlowsFolderName);

        /// <summary>Cached web-designer runtime installations.</summary>
        public static string WebRuntimesFolder => Resolve(WebRuntimesFolderName);

        /// <summary>Downloaded Obdenix Box update packages.</summary>
        public static string BoxUpdateFolder => Resolve(BoxUpdateFolderName);

        /// <summary>
        /// The effective folder for <paramref name="folderName"/>: the install-local folder as
        /// long as it already holds data (an older deployment), otherwise the one below
        /// <see cref="DataRoot"/>. With <paramref name="trailingSeparator"/>, the path ends with
        /// a directory separator.
        /// </summary>
        public static string Resolve(string folderName, bool trailingSeparator = false)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentException("A data folder name is required.", nameof(folderName));
            }

            var legacyFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folderName);

            // The install-local folder wins only while it holds entries; an empty or missing one
            // falls through to DataRoot.
            if (HasContent(legacyFolder))
            {
                // Nothing is cached here, so this check and log run on every access of the folder
                // properties.
                Log.Information("Data folder {Folder} is not configured, but {Legacy} already holds data — keeping it.", folderName, legacyFolder);
                return WithSeparator(legacyFolder, trailingSeparator);
            }

            return WithSeparator(Path.Combine(DataRoot, folderName), trailingSeparator);
        }

        private static string WithSeparator(string path, bool trailingSeparator)
        {
            if (!trailingSeparator || path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                return path;
            }

            return path + Path.DirectorySeparatorChar;
        }

        private static bool HasContent(string path)
        {
            try
            {
                return Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).Any();
            }
            catch
            {
                // If the folder cannot be listed, existence alone counts as content, so it stays
                // in use.
                return Directory.Exists(path);
            }
        }

        /// <summary>
        /// Walks the candidates – the shared canonical folder first, then numbered siblings –
        /// and keeps the first one this installation owns. An unmarked folder (data left behind
        /// by a deleted deployment) is taken over rather than multiplied indefinitely.
        /// </summary>
        private static string ResolveDataRoot()
        {
            var obdenixFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obdenix");

            // Candidates are ObdenixHub, then ObdenixHub_2 through ObdenixHub_99.
            for (var n = 1; n < 100; n++)
            {
                var candidate = Path.Combine(obdenixFolder, n == 1 ? CanonicalLeaf : CanonicalLeaf + "_" + n);

                if (TryClaim(candidate))
                {
                    return candidate;
                }
            }

            // When every candidate belongs to another live installation, the canonical folder is
            // shared without a marker.
            return Path.Combine(obdenixFolder, CanonicalLeaf);
        }

        private static bool TryClaim(string candidate)
        {
            try
            {
                var installDir = Normalize(AppDomain.CurrentDomain.BaseDirectory);
                var markerPath = Path.Combine(candidate, OwnerMarkerFileName);

                if (File.Exists(markerPath))
                {
                    // Both sides are normalised alike and compared case-insensitively, so a
                    // trailing separator or letter case does not make the owner foreign.
                    var owner = Normalize(File.ReadAllText(markerPath));

                    // Our own folder, or one that was copied along with the deployment – keep it.
                    if (owner.Length == 0 || string.Equals(owner, installDir, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    // Another owner counts only while its install folder still exists.
                    if (Directory.Exists(owner))
                    {
                        Log.Information("Data root {Candidate} belongs to the Obdenix Hub in {Owner} — looking for another one.", candidate, owner);
                        return false;
                    }

                    // The other installation is gone and left its data behind — adopt it.
                    Log.Information("Data root {Candidate} was left behind by {Owner}, which no longer exists — taking it over.", candidate, owner);
                }

                // Reached for a missing marker or an abandoned owner; the marker is rewritten with
                // this install folder.
                Directory.CreateDirectory(candidate);
                File.WriteAllText(markerPath, installDir);
                return true;
            }
            catch (Exception ex)
            {
                // Never let the ownership marker break the Host's startup – a shared folder still works.
                Log.Warning(ex, "The data root {Candidate} could not be marked; using it anyway.", candidate);
                // Returning true on failure ends the search, so an I/O error settles on that
                // candidate.
                return true;
            }
        }

        private static string Normalize(string path)
        {
            // Trailing separators are removed, so "C:\Hub\" and "C:\Hub" compare equal.
            return (path ?? string.Empty).Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
