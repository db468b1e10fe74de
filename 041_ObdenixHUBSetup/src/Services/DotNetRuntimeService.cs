using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Checks whether the shared .NET runtimes the installed components need are already present.
    /// </summary>
    internal static class DotNetRuntimeService
    {
        /// <summary>
        /// Microsoft.AspNetCore.App in any 8.x — the shared framework the API hosts need.
        /// </summary>
        public static bool IsAspNetCore8Installed()
        {
            return HasSharedFramework("Microsoft.AspNetCore.App", v => v.Major == 8);
        }

        /// <summary>Microsoft.WindowsDesktop.App 3.1.x only.</summary>
        public static bool IsDesktopRuntime31Installed()
        {
            // 3.1 is matched exactly, so a 3.0 or 3.2 runtime does not count.
            return HasSharedFramework("Microsoft.WindowsDesktop.App", v => v.Major == 3 && v.Minor == 1);
        }

        /// <summary>
        /// Looks at a shared framework's version folders directly rather than asking
        /// <c>dotnet --list-runtimes</c>.
        /// </summary>
        private static bool HasSharedFramework(string framework, Func<Version, bool> match)
        {
            foreach (var root in DotnetRoots())
            {
                var sharedDir = Path.Combine(root, "shared", framework);
                if (!Directory.Exists(sharedDir)) continue;

                try
                {
                    foreach (var versionDir in Directory.GetDirectories(sharedDir))
                    {
                        // A prerelease folder can carry a "-" suffix; the version proper is
                        // everything before it.
                        var name   = Path.GetFileName(versionDir);
                        // For example "8.0.0-rc.2" is parsed as "8.0.0".
                        var parsed = name.Split('-')[0];
                        if (Version.TryParse(parsed, out var version) && match(version))
                            return true;
                    }
                }
                catch
                {
                    // Transient access problems do not fail the whole check.
                }
            }
            return false;
        }

        private static IEnumerable<string> DotnetRoots()
        {
            var roots = new List<string>();

            // In a 32-bit process this resolves to Program Files (x86), so the fixed x64 path
            // below is added as well.
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (!string.IsNullOrEmpty(programFiles))
                roots.Add(Path.Combine(programFiles, "dotnet"));

            // The standard host location, regardless of where ProgramFiles points.
            roots.Add(@"C:\Program Files\dotnet");

            var registered = RegisteredInstallLocation();
            if (!string.IsNullOrEmpty(registered))
                roots.Add(registered);

            var fromEnv = Environment.GetEnvironmentVariable("DOTNET_ROOT");
            if (!string.IsNullOrEmpty(fromEnv))
                roots.Add(fromEnv);

            // Roots are deduplicated case-insensitively because Windows paths are
            // case-insensitive; roots that do not exist are skipped by the caller.
            return System.Linq.Enumerable.Distinct(roots, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The registered install path of the x64 dotnet host. Best effort — the root scan
        /// above does not depend on it being present.
        /// </summary>
        private static string RegisteredInstallLocation()
        {
            try
            {
                // The 64-bit view is forced so a 32-bit process reads the x64 key rather than its
                // redirected copy.
                using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using var key  = root.OpenSubKey(@"SOFTWARE\dotnet\Setup\InstalledVersions\x64");
                return key?.GetValue("InstallLocation") as string;
            }
            catch
            {
                return null;
            }
        }
    }
}
