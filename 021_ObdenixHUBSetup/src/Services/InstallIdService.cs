using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Resolves an installation ID that is STABLE across upgrades: the registry
    /// store that records the same InstallPath supplies the ID, and only when no
    /// such store exists is a fresh one generated.
    /// </summary>
    public static class InstallIdService
    {
        /// <summary>
        /// These key paths are relative to HKEY_LOCAL_MACHINE; Enumerate opens them only there.
        /// </summary>
        public const string HubRegRoot = @"Software\Obdenix\Hub";
        public const string ApiRegRoot = @"Software\Obdenix\Api";
        /// <summary>
        /// The suffix is appended to a 32-hex-digit GUID, e.g. "3f2a...9c_ObdenixHub", and the
        /// result becomes a subkey name under the root.
        /// </summary>
        public const string HubSuffix = "_ObdenixHub";
        public const string ApiSuffix = "_ObdenixHubApi";

        public static string ResolveHubInstallId(string installPath)
            => Resolve(HubRegRoot, installPath, HubSuffix);

        public static string ResolveApiInstallId(string apiInstallPath)
            => Resolve(ApiRegRoot, apiInstallPath, ApiSuffix);

        private static string Resolve(string regRoot, string installPath, string suffix)
        {
            // When several stores record the same path, the most recently written one supplies the
            // ID, so a rerun reuses it instead of minting another.
            var existing = FindByInstallPath(regRoot, installPath)?.InstallId;
            return existing ?? Guid.NewGuid().ToString("N") + suffix;
        }

        /// <summary>
        /// An ID already RECORDED for this exact install path in <paramref name="regRoot"/>,
        /// or null when there is no such record yet (then <see cref="Resolve"/> mints a
        /// fresh one).
        /// </summary>
        public static string FindInstallIdForPath(string regRoot, string installPath)
        {
            var entry = FindByInstallPath(regRoot, installPath);
            return entry?.InstallId;
        }

        /// <summary>
        /// The installation that stores itself under <paramref name="installPath"/> in
        /// <paramref name="regRoot"/>, or null when there is none.
        /// </summary>
        public static InstalledEntry? FindByInstallPath(string regRoot, string installPath)
        {
            var entries = FindAllByInstallPath(regRoot, installPath);
            // Entries arrive newest first, so index 0 is the store FindDuplicatesByInstallPath
            // leaves out.
            return entries.Count == 0 ? null : entries[0];
        }

        /// <summary>
        /// The OLDER stores that also store themselves under <paramref name="installPath"/> in
        /// <paramref name="regRoot"/> — all but the one <see cref="FindByInstallPath"/> answers
        /// with. Ordered by LastWriteUtc descending.
        /// </summary>
        public static IReadOnlyList<InstalledEntry> FindDuplicatesByInstallPath(string regRoot, string installPath)
        {
            var entries = FindAllByInstallPath(regRoot, installPath);
            return entries.Count > 1 ? entries.Skip(1).ToList() : Array.Empty<InstalledEntry>();
        }

        // Stored paths may differ in case or trailing separators, so comparisons
        // normalize both sides through this single path.
        public static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                // A blank path is returned as given and null becomes empty, so callers can always
                // compare the result.
                return path ?? string.Empty;
            }

            try
            {
                // GetFullPath resolves relative segments, e.g. "C:\\App\\bin\\..\\" becomes
                // "C:\\App", and the separator trim makes "C:\\App\\" and "C:\\App" match.
                return Path.GetFullPath(path).TrimEnd('\\', '/');
            }
            catch
            {
                // An unresolvable path still gets its trailing separators trimmed, so the
                // comparison stays consistent instead of throwing.
                return path.TrimEnd('\\', '/');
            }
        }

        private static List<InstalledEntry> FindAllByInstallPath(string regRoot, string installPath)
        {
            // A blank target returns nothing rather than matching the stores whose InstallPath is
            // empty.
            if (string.IsNullOrWhiteSpace(installPath)) return new List<InstalledEntry>();
            var target = NormalizePath(installPath);
            return Enumerate(regRoot)
                .Where(e => !string.IsNullOrEmpty(e.InstallPath)
                         && string.Equals(NormalizePath(e.InstallPath), target, StringComparison.OrdinalIgnoreCase))
                // Most recently written store first.
                .OrderByDescending(e => e.LastWriteUtc)
                .ToList();
        }

        public static IReadOnlyList<InstalledEntry> Enumerate(string regRoot)
        {
            var result = new List<InstalledEntry>();
            try
            {
                using var root = Registry.LocalMachine.OpenSubKey(regRoot);
                if (root is null) return result;

                foreach (var name in root.GetSubKeyNames())
                {
                    using var sub = root.OpenSubKey(name);
                    if (sub is null) continue;
                    // The subkey name itself is the install ID; missing or non-string values
                    // become empty strings, and entries with an empty path never match a lookup.
                    result.Add(new InstalledEntry(
                        InstallId: name,
                        InstallPath: sub.GetValue("InstallPath") as string ?? string.Empty,
                        Version: sub.GetValue("Version") as string ?? string.Empty,
                        LastWriteUtc: RegistryTimestamp.LastWriteUtc(sub)));
                }
            }
            catch
            {
                // root key absent or unreadable -> treat as empty
            }
            return result;
        }

        /// <summary>
        /// LastWriteUtc defaults to DateTime.MinValue, so entries without a timestamp sort last in
        /// the newest-first order.
        /// </summary>
        public readonly record struct InstalledEntry(
            string InstallId,
            string InstallPath,
            string Version,
            DateTime LastWriteUtc = default);
    }
}
