using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.HUB.Setup.Services
{
    /// <summary>
    /// Wraps IIS's own management tool, <c>%windir%\System32\inetsrv\appcmd.exe</c>, to find the
    /// sites and application pools that host a directory and to stop them.
    /// </summary>
    internal static class AppCmdService
    {
        /// <summary>
        /// Full path of IIS's own command-line management tool.
        /// </summary>
        public static string AppCmdPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "inetsrv", "appcmd.exe");

        public static bool AppCmdAvailable() => File.Exists(AppCmdPath);

        /// <summary>
        /// Every IIS site whose virtual directory maps to <paramref name="physicalPath"/>.
        ///
        /// Reads the IIS configuration directly first
        /// (<see cref="Shared.Services.IisConfigReader"/>) and only falls back to
        /// <c>appcmd.exe</c> when that could not be parsed. Queried fresh on every call.
        /// </summary>
        public static async Task<IReadOnlyList<string>> GetSitesInstalledAtAsync(string physicalPath, CancellationToken cancellationToken = default)
        {
            // A parsed result is returned even when empty; appcmd is only used when the
            // configuration could not be parsed.
            var direct = Shared.Services.IisConfigReader.GetSiteNamesAt(physicalPath, out var directParsed);
            if (directParsed)
            {
                return direct;
            }

            if (!AppCmdAvailable())
            {
                // Without appcmd, the result is an empty list and cannot be told apart from "no
                // sites".
                return Array.Empty<string>();
            }

            var result = await ProcessRunner.ExecuteAsync(AppCmdPath, "list vdir", workingDirectory: null, cancellationToken).ConfigureAwait(false);

            // `list vdir` outputs e.g. VDIR "Default Web Site/foo" (physicalPath:C:\inetpub\wwwroot)
            var sites = new List<string>();
            foreach (var line in SplitLines(result.StandardOutput))
            {
                if (!line.StartsWith("VDIR ", StringComparison.Ordinal))
                {
                    continue;
                }

                // The site name runs from the first quote up to the first '/' after it.
                var quoteBefore = line.IndexOf('"');
                // Lines that lack a quote or a slash after it are skipped; they carry no site
                // name.
                var slashAfter = quoteBefore >= 0 ? line.IndexOf('/', quoteBefore + 1) : -1;
                if (quoteBefore >= 0 && slashAfter >= 0)
                {
                    // "Default Web Site/foo" → Default Web Site
                    var vname = line.Substring(quoteBefore + 1, slashAfter - quoteBefore - 1);
                    // physicalPath:...) appears after the vName
                    var physicalMarker = line.IndexOf("(physicalPath:", StringComparison.Ordinal);
                    if (physicalMarker >= 0)
                    {
                        // Everything after the marker is taken, so a path that itself contains ')'
                        // keeps all but the final one.
                        var physicalStart = line.Substring(physicalMarker + "(physicalPath:".Length);
                        // Strip the trailing ")"
                        if (physicalStart.EndsWith(")", StringComparison.Ordinal))
                        {
                            physicalStart = physicalStart.Substring(0, physicalStart.Length - 1);
                        }

                        string fullPath;
                        try
                        {
                            // Paths in appcmd output can contain variables such as %SystemDrive%;
                            // a path that fails to expand is skipped.
                            fullPath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(physicalStart));
                        }
                        catch
                        {
                            continue;
                        }

                        if (PathsEqual(physicalPath, fullPath))
                        {
                            // A site with several matching virtual directories is added once per
                            // match.
                            sites.Add(vname);
                        }
                    }
                }
            }

            return sites;
        }

        /// <summary>
        /// The application pool of <paramref name="siteName"/>'s application, or
        /// <c>null</c> when none is found.
        /// </summary>
        public static async Task<string?> GetAppPoolNameOfSiteAsync(string siteName, CancellationToken cancellationToken = default)
        {
            if (!AppCmdAvailable())
            {
                return null;
            }

            var result = await ProcessRunner.ExecuteAsync(AppCmdPath, "list app", workingDirectory: null, cancellationToken).ConfigureAwait(false);
            foreach (var line in SplitLines(result.StandardOutput))
            {
                if (!line.StartsWith("APP ", StringComparison.Ordinal))
                {
                    continue;
                }

                var quoteIndex = line.IndexOf('"');
                var slashIndex = quoteIndex >= 0 ? line.IndexOf('/', quoteIndex + 1) : -1;
                if (quoteIndex < 0 || slashIndex < 0)
                {
                    continue;
                }

                var appSiteName = line.Substring(quoteIndex + 1, slashIndex - quoteIndex - 1);
                // Site names are compared case-sensitively here, unlike the path comparisons.
                if (!string.Equals(appSiteName, siteName, StringComparison.Ordinal))
                {
                    continue;
                }

                // APP "Default Web Site/" (applicationPool:DefaultAppPool)
                var poolMarker = line.IndexOf("(applicationPool:", StringComparison.Ordinal);
                if (poolMarker >= 0)
                {
                    var poolName = line.Substring(poolMarker + "(applicationPool:".Length);
                    if (poolName.EndsWith(")", StringComparison.Ordinal))
                    {
                        poolName = poolName.Substring(0, poolName.Length - 1);
                    }

                    // The first APP line of the site wins, which is normally its root application.
                    return poolName;
                }
            }

            return null;
        }

        /// <summary>
        /// Every TCP port any IIS <c>http</c>/<c>https</c> binding currently listens on,
        /// duplicates removed. An empty list is a legitimate result (no bindings, or
        /// <c>appcmd.exe</c> unavailable), never a failure.
        /// </summary>
        public static async Task<IReadOnlyList<int>> GetAllListenPortsAsync(CancellationToken cancellationToken = default)
        {
            if (!AppCmdAvailable())
            {
                return Array.Empty<int>();
            }

            var result = await ProcessRunner
                .ExecuteAsync(AppCmdPath, "list sites /text:bindings", workingDirectory: null, cancellationToken)
                .ConfigureAwait(false);

            var ports = new List<int>();
            // Each output line holds one site's bindings; duplicates across sites are removed
            // here.
            foreach (var line in (result.StandardOutput ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (var port in ParseListenPortsFromBindings(line))
                {
                    if (!ports.Contains(port))
                    {
                        ports.Add(port);
                    }
                }
            }

            return ports;
        }

        /// <summary>
        /// Pulls every <c>http</c>/<c>https</c> listen port out of one site's
        /// <c>appcmd /text:bindings</c> value: comma-separated bindings of the form
        /// <c>protocol/address:port:host</c> (e.g. <c>http/*:80:,https/*:443:</c>). Other protocols
        /// are skipped; duplicate ports are returned once, in the order first seen.
        /// </summary>
        internal static IReadOnlyList<int> ParseListenPortsFromBindings(string bindings)
        {
            var ports = new List<int>();
            if (string.IsNullOrWhiteSpace(bindings))
            {
                return ports;
            }

            foreach (var entry in bindings.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var trimmed = entry.Trim();
                var slash = trimmed.IndexOf('/');
                // A slash at index 0 means an empty protocol, so the entry is skipped.
                if (slash <= 0)
                {
                    continue;
                }

                var protocol = trimmed.Substring(0, slash).Trim();
                if (!protocol.Equals("http", StringComparison.OrdinalIgnoreCase)
                    && !protocol.Equals("https", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var hostAndPort = trimmed.Substring(slash + 1).Split(':');
                if (hostAndPort.Length < 2)
                {
                    continue;
                }

                // Ports outside 1–65535 and values that are not numbers are ignored.
                if (int.TryParse(hostAndPort[1].Trim(), out var port) && port > 0 && port <= 65535 && !ports.Contains(port))
                {
                    ports.Add(port);
                }
            }

            return ports;
        }

        /// <summary>
        /// Every w3wp.exe worker process currently attached to <paramref name="appPoolName"/>,
        /// parsed out of <c>appcmd list wp /apppool.name:"..."</c>. When appcmd isn't available,
        /// an empty list is returned.
        /// </summary>
        public static async Task<IReadOnlyList<int>> GetWorkerProcessPidsAsync(string appPoolName, CancellationToken cancellationToken = default)
        {
            // A pool name containing a quote could end the quoted argument early, so none is
            // queried.
            if (!AppCmdAvailable() || !IsSafeArgument(appPoolName))
            {
                return Array.Empty<int>();
            }

            var result = await ProcessRunner
                .ExecuteAsync(AppCmdPath, $"list wp /apppool.name:\"{appPoolName}\"", workingDirectory: null, cancellationToken)
                .ConfigureAwait(false);

            var pids = new List<int>();
            foreach (var line in SplitLines(result.StandardOutput))
            {
                if (!line.StartsWith("WP ", StringComparison.Ordinal))
                {
                    continue;
                }

                // WP "7320" (applicationPool:DefaultAppPool)
                var pidStart = line.IndexOf('"');
                var pidEnd = pidStart >= 0 ? line.IndexOf('"', pidStart + 1) : -1;
                if (pidStart >= 0 && pidEnd >= 0)
                {
                    var pidText = line.Substring(pidStart + 1, pidEnd - pidStart - 1);
                    // A quoted value that is not a number is skipped and does not end the scan.
                    if (int.TryParse(pidText, out var pid))
                    {
                        pids.Add(pid);
                    }
                }
            }

            return pids;
        }

        /// <summary>
        /// Stops the IIS site <paramref name="siteName"/>.
        /// </summary>
        public static async Task StopSiteAsync(string siteName, CancellationToken cancellationToken = default)
        {
            // Returns without error when appcmd is missing, so callers cannot tell a stop from a
            // skip.
            if (!AppCmdAvailable() || !IsSafeArgument(siteName))
            {
                return;
            }

            await ProcessRunner.ExecuteAsync(AppCmdPath, $"stop site \"{siteName}\"", workingDirectory: null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns without effect when appcmd is missing or the name contains a quote.
        /// </summary>
        public static async Task StopAppPoolAsync(string poolName, CancellationToken cancellationToken = default)
        {
            if (!AppCmdAvailable() || !IsSafeArgument(poolName))
            {
                return;
            }

            await ProcessRunner.ExecuteAsync(AppCmdPath, $"stop apppool \"{poolName}\"", workingDirectory: null, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// A value placed inside a quoted appcmd argument must not be able to close the quote.
        /// </summary>
        private static bool IsSafeArgument(string? value)
            => value == null || value.IndexOf('"') < 0;

        /// <summary>
        /// Yields the non-empty lines of an <c>appcmd</c> report, without the trailing <c>\r</c>
        /// of Windows line endings.
        /// </summary>
        private static IEnumerable<string> SplitLines(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }

            // Line endings are normalized first so that no line keeps a trailing '\r'.
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Length > 0)
                {
                    yield return line;
                }
            }
        }

        private static bool PathsEqual(string a, string b)
        {
            try
            {
                // Trailing backslashes are trimmed, so "C:\App\" equals "c:\app"; a path that
                // cannot be resolved never matches.
                return Path.GetFullPath(a).TrimEnd('\\').Equals(Path.GetFullPath(b).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
