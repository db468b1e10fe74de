using System;
using System.Diagnostics;
using System.IO;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Liest die <b>Produktversion</b> einer Komponente aus den Dateien in ihrem Installationsordner.
    /// </summary>
    /// <remarks>
    /// Gelesen wird das <b>Datei-Versionsfeld</b> (<c>FileVersionInfo.FileVersion</c>), nicht die
    /// Assembly-Version.
    /// </remarks>
    public static class ProductVersionReader
    {
        /// <summary>
        /// Versucht, die Produktversion aus den Dateien im <paramref name="installPath"/> zu lesen:
        /// zuerst aus der aus dem Namen der Anwendung abgeleiteten Assembly (<c>.exe</c> → <c>.dll</c>),
        /// danach aus der Anwendungsdatei <paramref name="exeName"/> selbst.
        /// </summary>
        /// <returns>
        /// Die Produktversion oder <c>null</c>, wenn weder die Assembly noch die Anwendungsdatei eine
        /// Version trägt.
        /// </returns>
        public static string? TryReadVersion(string? installPath, string exeName)
        {
            if (string.IsNullOrWhiteSpace(installPath) || string.IsNullOrWhiteSpace(exeName))
            {
                return null;
            }

            // The DLL is tried before the executable, so an application host whose own version
            // differs from the assembly never wins while the DLL carries one; for "App.exe" the
            // order is "App.dll", then "App.exe".
            foreach (var fileName in new[] { Path.ChangeExtension(exeName, ".dll"), exeName })
            {
                var fileVersion = TryReadFileVersion(Path.Combine(installPath, fileName));
                if (fileVersion != null)
                {
                    return fileVersion;
                }
            }

            return null;
        }

        /// <summary>
        /// Liest das Datei-Versionsfeld einer Datei. Fehlt die Datei, fehlt das Feld oder ist es nicht
        /// lesbar, ist das Ergebnis <c>null</c>.
        /// </summary>
        private static string? TryReadFileVersion(string filePath)
        {
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    return null;
                }

                var version = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
                // A blank or whitespace-only field counts as no version, so the loop falls through
                // to the next file instead of returning an empty string.
                return string.IsNullOrWhiteSpace(version) ? null : version.Trim();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so that one unreadable file only moves the
                // search on to the next candidate.
                LogService.LogWarning($"Could not read the version of '{filePath}': {ex.Message}");
                return null;
            }
        }
    }
}
