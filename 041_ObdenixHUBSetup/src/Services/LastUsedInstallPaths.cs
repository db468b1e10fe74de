/*
 * Finds the newest install folder of the Hub or API. It gathers candidate paths from the
 * per-installation entries under the setup's registry root, adds any legacy entry, and keeps the
 * path with the latest write time; it returns null when no candidate has a path.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Locates the most recently used installation folder of a product.
    /// </summary>
    internal static class LastUsedInstallPaths
    {
        public static string Hub() => MostRecent(Candidates("Software\\Obdenix\\Hub", LegacyInstallRegistry.Hub()));
        public static string Api() => MostRecent(Candidates("Software\\Obdenix\\Api", LegacyInstallRegistry.Api()));

        private static IEnumerable<(string Path, DateTime Written)> Candidates(string regRoot, LegacyInstallRegistry.LegacyEntry? legacy)
        {
            var list = new List<(string, DateTime)>();
            foreach (var e in InstallIdService.Enumerate(regRoot))
            {
                if (!string.IsNullOrWhiteSpace(e.InstallPath))
                {
                    list.Add((e.InstallPath, e.LastWriteUtc));
                }
            }

            // The legacy entry goes last, so on equal timestamps an entry under the setup's root
            // wins.
            if (legacy.HasValue && !string.IsNullOrWhiteSpace(legacy.Value.InstallPath))
            {
                list.Add((legacy.Value.InstallPath, legacy.Value.LastWriteUtc));
            }

            return list;
        }

        internal static string MostRecent(IEnumerable<(string Path, DateTime Written)> candidates)
        {
            string path = null;
            DateTime best = DateTime.MinValue;
            foreach (var (candidatePath, written) in candidates)
            {
                if (string.IsNullOrWhiteSpace(candidatePath))
                {
                    continue;
                }

                // The null check accepts the first path even when its time is DateTime.MinValue.
                // The strict comparison keeps the earlier path on ties: (A,10:00), (B,12:00),
                // (C,12:00) yields B.
                if (path == null || written > best)
                {
                    path = candidatePath;
                    best = written;
                }
            }

            return path;
        }
    }
}
