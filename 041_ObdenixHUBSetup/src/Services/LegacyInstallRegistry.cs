using System;
using Microsoft.Win32;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Detects an installation that was recorded under the installer product's name
    /// ('Software\Obdenix Hub', 'Software\Obdenix Hub API') instead of the setup's own
    /// root key.
    ///
    /// The installer reads these keys as a fallback and can remove them once the installation
    /// is recorded in its own root.
    /// </summary>
    internal static class LegacyInstallRegistry
    {
        public const string HubProductKey = @"Software\Obdenix Hub";
        public const string ApiProductKey = @"Software\Obdenix Hub API";
        public const string HubUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Obdenix Hub";
        public const string ApiUninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Obdenix Hub API";

        /// <summary>File name of the Hub's uninstaller.</summary>
        public const string HubUninstallerFileName = "uninstall.exe";

        /// <summary>File name of the API's uninstaller, distinct from the Hub's.</summary>
        public const string ApiUninstallerFileName = "api_uninstall.exe";

        /// <summary>
        /// The installation a legacy entry points at — InstallPath when present, else the
        /// install location, else the folder its uninstaller string pointed at — or null when
        /// no legacy entry exists.
        /// </summary>
        public static LegacyEntry? Hub() => Read(HubProductKey, HubUninstallKey);

        /// <inheritdoc cref="Hub"/>
        public static LegacyEntry? Api() => Read(ApiProductKey, ApiUninstallKey);

        /// <summary>
        /// Both keys are read from the 64-bit view, so a 32-bit process still sees the same
        /// entries.
        /// </summary>
        public static LegacyEntry? Read(string productKey, string uninstallKey)
        {
            var installPath = ReadValue(productKey, "InstallPath");
            var installLocation = ReadValue(uninstallKey, "InstallLocation");
            var uninstallString = ReadValue(uninstallKey, "UninstallString");
            // Either key alone counts as an installation; the path may then be empty.
            var exists = KeyExists(productKey) || KeyExists(uninstallKey);
            if (!exists)
            {
                return null;
            }

            // Order of trust: product InstallPath, then InstallLocation, then the uninstaller's
            // folder.
            var path = FirstNonEmpty(installPath, installLocation, DirectoryOf(uninstallString));
            var version = FirstNonEmpty(ReadValue(uninstallKey, "DisplayVersion"), ReadValue(productKey, "Version"));
            // A missing key gives default (MinValue), so the other key's time wins.
            var written = Latest(LastWriteUtc(productKey), LastWriteUtc(uninstallKey));
            return new LegacyEntry(path ?? string.Empty, version ?? string.Empty, written);
        }

        /// Whether <paramref name="legacyInstallPath"/> still denotes a retired installation worth
        /// migrating: one that duplicates the instance we install into, or has lost its app
        /// binaries. Anything else may be the real, independent installation the next-generation
        /// installer is opening next to.
        public static bool IsStale(
            string legacyInstallPath,
            string currentInstallPath,
            Func<string, bool> folderHoldsApp) => IsStale(legacyInstallPath, currentInstallPath, folderHoldsApp, null);

        /// <param name="migratedFromPath">
        /// The folder this new-generation instance was already migrated from; a legacy entry
        /// pointing there counts as stale.
        /// </param>
        public static bool IsStale(
            string legacyInstallPath,
            string currentInstallPath,
            Func<string, bool> folderHoldsApp,
            string migratedFromPath)
        {
            // A legacy entry with no path has nothing left to migrate.
            if (string.IsNullOrWhiteSpace(legacyInstallPath))
            {
                return true;
            }

            if (PathsEqual(legacyInstallPath, currentInstallPath))
            {
                return true;
            }

            if (!string.IsNullOrWhiteSpace(migratedFromPath) && PathsEqual(legacyInstallPath, migratedFromPath))
            {
                return true;
            }

            // Only reached for a distinct folder: it is stale only if the app binaries are gone.
            return !folderHoldsApp(legacyInstallPath);
        }

        /// <summary>
        /// Removes the old-root keys once the installation is recorded in its new root. Keys that
        /// are already gone are skipped; failures are logged, not thrown.
        /// </summary>
        public static void Remove(string productKey, string uninstallKey)
        {
            DeleteKey(productKey);
            DeleteKey(uninstallKey);
        }

        private static void DeleteKey(string subKey)
        {
            try
            {
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                // A missing key returns early, so nothing is logged for it.
                if (hklm.OpenSubKey(subKey) == null)
                {
                    return;
                }

                // false: a key deleted between the check and here does not throw.
                hklm.DeleteSubKeyTree(subKey, false);
                LogService.Log($"Removed the old registry entry HKLM\\{subKey} (superseded by the per-installation key).");
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"Could not remove the old registry entry HKLM\\{subKey}: {ex.Message}");
            }
        }

        private static string ReadValue(string subKey, string valueName)
        {
            try
            {
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = hklm.OpenSubKey(subKey);
                // Non-string values such as DWORDs read as null.
                return key?.GetValue(valueName) as string;
            }
            catch
            {
                return null;
            }
        }

        private static bool KeyExists(string subKey)
        {
            try
            {
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = hklm.OpenSubKey(subKey);
                return key != null;
            }
            catch
            {
                return false;
            }
        }

        private static DateTime LastWriteUtc(string subKey)
        {
            try
            {
                using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key = hklm.OpenSubKey(subKey);
                return key != null ? RegistryTimestamp.LastWriteUtc(key) : default;
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// Ties return a; either is equal.
        /// </summary>
        private static DateTime Latest(DateTime a, DateTime b) => a >= b ? a : b;

        private static string FirstNonEmpty(params string[] candidates)
        {
            foreach (var candidate in candidates)
            {
                if (!string.IsNullOrWhiteSpace(candidate))
                {
                    // Whitespace-only values are skipped; the chosen one is trimmed.
                    return candidate.Trim();
                }
            }

            return null;
        }

        /// The directory of the uninstaller string's path with surrounding quotes stripped; null
        /// when the string is empty or cannot be parsed.
        private static string DirectoryOf(string uninstallString)
        {
            if (string.IsNullOrWhiteSpace(uninstallString))
            {
                return null;
            }

            try
            {
                var path = uninstallString.Trim().Trim('"');
                return System.IO.Path.GetDirectoryName(path);
            }
            catch
            {
                return null;
            }
        }

        private static bool PathsEqual(string a, string b)
        {
            // An empty side never equals anything, so two empty paths do not count as the same
            // folder.
            if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
            {
                return false;
            }

            try
            {
                return string.Equals(
                    System.IO.Path.GetFullPath(a).TrimEnd('\\'),
                    System.IO.Path.GetFullPath(b).TrimEnd('\\'),
                    StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Unresolvable paths are compared as text, trailing backslashes ignored.
                return string.Equals(a.TrimEnd('\\'), b.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
            }
        }

        public readonly record struct LegacyEntry(
            string InstallPath,
            string Version,
            DateTime LastWriteUtc);
    }
}
