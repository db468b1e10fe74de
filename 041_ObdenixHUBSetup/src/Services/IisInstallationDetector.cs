using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obdenix.HUB.Setup.Models;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Detects whether an IIS-era Obdenix Hub installation is present, so the installer
    /// can recognise one that has to be migrated.
    /// <para>
    /// The visible evidence, in priority order:
    /// </para>
    /// <list type="number">
    ///   <item>An IIS site whose physical path holds the Obdenix Hub
    ///         application (<see langword="false"/> when the configuration
    ///         cannot be read).</item>
    ///   <item>A known install folder — the legacy defaults or a leftover
    ///         registry pointer — that still carries an application.</item>
    /// </list>
    /// A registry pointer alone is deliberately not enough: it survives an
    /// uninstall, and the folder it names must still hold an installation.
    /// </summary>
    internal static class IisInstallationDetector
    {
        /// <summary>
        /// <see langword="true"/> when an IIS-era installation is present.
        /// Never throws — a false/true verdict is always returned so the
        /// caller can fall through to the standard install path safely when
        /// detection fails.
        /// </summary>
        public static bool AnyIisInstallation()
        {
            try
            {
                // The IIS check runs first, and folders are probed only when no site was found.
                // Each folder still has to pass IsIisEraInstall, which is why a stale registry
                // pointer alone does not count.
                return IisSiteServesHubApp() || KnownInstallFolders().Any(WizardState.IsIisEraInstall);
            }
            catch (Exception ex)
            {
                LogService.LogWarning($"IIS installation detection failed: {ex.Message}");
                // Returning false on any failure sends the caller down the standard install path
                // instead of aborting.
                return false;
            }
        }

        /// <summary>
        /// Checks every IIS site's physical path for a Obdenix Hub
        /// application assembly.
        /// </summary>
        private static bool IisSiteServesHubApp()
        {
            var paths = IisConfigReader.GetAllSitePhysicalPaths(out var comOk);
            // When IIS configuration cannot be read this returns false, and the folder probe in
            // AnyIisInstallation still runs.
            if (!comOk)
                return false;

            return paths.Any(path =>
            {
                try
                {
                    // The check uses only a file-name pattern: any DLL starting with Obdenix.HUB
                    // marks the path, whatever it contains.
                    return Directory.Exists(path)
                        && Directory.EnumerateFiles(path, "Obdenix.HUB*.dll").Any();
                }
                catch
                {
                    // A path IIS points at that we cannot inspect (locked,
                    // network share unavailable, …) simply doesn't count.
                    return false;
                }
            });
        }

        /// <summary>
        /// Install roots to probe for an application (the caller verifies one
        /// is actually present before trusting a hit). Combines the known
        /// defaults, the legacy uninstall pointers and any install-id
        /// registrations.
        /// </summary>
        private static IEnumerable<string?> KnownInstallFolders()
        {
            var folders = new List<string?>
            {
                "C:\\inetpub\\ObdenixHub",
                "C:\\inetpub\\ObdenixHubApi",
            };

            // Hub and API have distinct install folders; both are probed.
            folders.Add(LegacyInstallRegistry.Hub()?.InstallPath);
            // Either registry lookup may return null; nulls are added here and filtered out below.
            folders.Add(LegacyInstallRegistry.Api()?.InstallPath);
            folders.AddRange(InstallIdService.Enumerate("Software\\Obdenix\\Hub")
                .Select(e => e.InstallPath));
            folders.AddRange(InstallIdService.Enumerate("Software\\Obdenix\\Api")
                .Select(e => e.InstallPath));

            // Blank entries are removed and paths that differ only in case are collapsed, so each
            // folder is probed once.
            return folders
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Distinct(StringComparer.OrdinalIgnoreCase);
        }
    }
}
