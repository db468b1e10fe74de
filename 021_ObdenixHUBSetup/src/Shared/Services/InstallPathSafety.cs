using System;
using System.IO;

namespace Obdenix.HUB.Setup.Shared.Services
{
    /// <summary>
    /// Sicherheitsprüfung vor dem rekursiven Löschen eines von der Registry gemeldeten
    /// <c>InstallPath</c>: jeder Pfad, den der Deinstaller löschen will, muss diese Prüfung bestehen.
    /// </summary>
    public static class InstallPathSafety
    {
        /// <summary>
        /// Returns true only for an existing, absolute, non-root, non-reparse directory that either
        /// contains the uninstaller or carries the Obdenix marker files.
        /// </summary>
        public static bool IsDeletableInstallDir(string? installPath, string? uninstallerExeDir)
        {
            if (string.IsNullOrWhiteSpace(installPath))
            {
                // leer / whitespace: kein verwertbarer InstallPath.
                return false;
            }

            // Relative or drive-relative input such as "C:foo" is refused, so the result never
            // depends on the current directory.
            if (!Path.IsPathFullyQualified(installPath))
            {
                return false;
            }

            string full;
            try
            {
                full = Path.GetFullPath(installPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(full))
            {
                return false;
            }

            string? root;
            try
            {
                // Laufwerks- bzw. UNC-Wurzel ohne abschließenden Trenner.
                root = Path.GetPathRoot(full)?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            catch
            {
                return false;
            }

            // Example: "C:\" trims to "C:", matching its root, and is refused.
            if (string.Equals(full, root, StringComparison.OrdinalIgnoreCase))
            {
                // Wurzelverzeichnis ist tabu.
                return false;
            }

            if (!Directory.Exists(full))
            {
                return false;
            }

            FileAttributes attr;
            try
            {
                attr = File.GetAttributes(full);
            }
            catch
            {
                return false;
            }

            // A junction or symlink is refused because recursive deletion could reach its target.
            if ((attr & FileAttributes.ReparsePoint) != 0)
            {
                // Symlink oder Junction.
                return false;
            }

            // The uninstaller's own folder is accepted even without marker files.
            if (IsUnder(full, uninstallerExeDir))
            {
                // Der Deinstaller liegt in diesem Verzeichnis: eigener Installationsordner.
                return true;
            }

            return HasObdenixMarker(full);
        }

        /// <summary>
        /// Wahr, wenn das Verzeichnis Uninstall\uninstall.json und mindestens eine
        /// Obdenix.HUB*.dll enthält.
        /// </summary>
        private static bool HasObdenixMarker(string dir)
        {
            try
            {
                if (!File.Exists(Path.Combine(dir, "Uninstall", "uninstall.json")))
                {
                    return false;
                }

                // One matching DLL is enough; the loop returns on the first hit.
                foreach (string dll in Directory.EnumerateFiles(dir, "Obdenix.HUB*.dll"))
                {
                    _ = dll;
                    return true;
                }
            }
            catch
            {
                // Nicht prüfbar: kein Marker.
                return false;
            }

            return false;
        }

        /// <summary>
        /// True, wenn <paramref name="candidate"/> gleich <paramref name="ancestor"/> ist oder darunter liegt.
        /// Reine Präfix-Treffer (C:\Programme vs. C:\Programme-x) zählen nicht.
        /// </summary>
        private static bool IsUnder(string ancestor, string? candidate)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                return false;
            }

            try
            {
                string ancestorFull = Path.GetFullPath(ancestor).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string candidateFull = Path.GetFullPath(candidate!).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // The appended separator stops "C:\App" from matching "C:\App-x".
                return candidateFull.Equals(ancestorFull, StringComparison.OrdinalIgnoreCase) ||
                       candidateFull.StartsWith(ancestorFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
