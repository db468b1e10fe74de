using System.Text;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// The end-of-installation note about migrating out of legacy Obdenix installation folders.
    ///
    /// It lists what moved where, whether the old folders were removed or kept, and reminds the
    /// reader to update anything that still references the old paths. Returns null when nothing
    /// was migrated.
    /// </summary>
    internal static class MigrationSummary
    {
        /// <param name="oldFoldersRemoved">Whether the installer actually deleted the migrated
        /// folders.</param>
        public static string Build(
            string hubMigrateFrom,
            string apiMigrateFrom,
            string installPath,
            string apiInstallPath,
            string dataPath,
            bool oldFoldersRemoved,
            string pendingOldFolder = null,
            bool oldFolderHadShareOrAcl = false,
            string hubDataMigrateFrom = null)
        {
            // Whitespace-only paths count as not migrated.
            bool hubMigrated = !string.IsNullOrWhiteSpace(hubMigrateFrom);
            bool apiMigrated = !string.IsNullOrWhiteSpace(apiMigrateFrom);

            // A pure data migration never moved the programs — residue notes must not claim
            // the program folder was emptied out.
            bool dataMigratedOnly = !hubMigrated && !apiMigrated && !string.IsNullOrWhiteSpace(hubDataMigrateFrom);
            // Null tells the caller there is nothing to show.
            if (!hubMigrated && !apiMigrated && !dataMigratedOnly)
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.AppendLine("What moved:");
            if (hubMigrated)
            {
                sb.AppendLine($"  • Hub programs: {hubMigrateFrom}  →  {installPath}");
            }

            if (apiMigrated)
            {
                sb.AppendLine($"  • API programs: {apiMigrateFrom}  →  {apiInstallPath}");
            }

            // Data moved together with the Hub programs; its source is the old program folder, so
            // only the target is shown.
            if (hubMigrated && !string.IsNullOrWhiteSpace(dataPath))
            {
                sb.AppendLine($"  • Hub data (files, flows, update packages): →  {dataPath}");
            }

            if (dataMigratedOnly)
            {
                sb.AppendLine($"  • Hub data (files, flows, update packages): {hubDataMigrateFrom}  →  {dataPath}");
                sb.AppendLine($"  • The installation itself stayed in {hubDataMigrateFrom}.");
            }

            // In a data-only migration no program folder was removed or kept, so that line is left
            // out.
            if (!dataMigratedOnly)
            {
                sb.AppendLine(oldFoldersRemoved
                    ? "  • The old folder(s) were removed."
                    : "  • The old folder(s) were kept — delete them manually once no longer needed.");
            }

            // Shown independently of oldFoldersRemoved, since locked files can remain after a
            // removal.
            if (!string.IsNullOrWhiteSpace(pendingOldFolder))
            {
                sb.AppendLine($"  • Leftovers from the move remain at {pendingOldFolder} (files were locked); a later setup run will retry, or delete them manually.");
            }

            sb.AppendLine();
            sb.AppendLine("Update anything that referenced the old folder: backup jobs, antivirus/EDR exclusions, network shares, custom scripts and scheduled tasks.");
            if (oldFolderHadShareOrAcl)
            {
                sb.AppendLine("The old folder had custom permissions or a network share — re-create them on the new location if still needed.");
            }
            // TrimEnd drops the final line break so callers can append their own spacing.
            return sb.ToString().TrimEnd();
        }
    }
}
