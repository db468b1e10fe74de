/*
 * Decides whether the own SQL database (server plus catalog) or the own SQL login (server plus
 * User Id) is referenced by no other installation whose InstallPath is registered under HKLM. The
 * public checks parse the own connection string, collect install directories from two
 * multi-instance roots and two single keys in both registry views, and drop the own directory.
 * They then read each remaining appsettings.json through RemoveHubDataTask.ReadConnectionString
 * and compare canonicalized data sources. Except where there is nothing of its own to compare, a
 * true result requires every registry view and every existing peer file to have been read, and the
 * class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using Obdenix.HUB.Setup.Shared.Tasks;

namespace Obdenix.HUB.Setup.Shared.Services
{
    /// <summary>
    /// Erkennt, ob die eigene HUB-Datenbank bzw. der eigene SQL-Login von keinem anderen
    /// lokal installierten HUB/API mehr genutzt wird.
    ///
    /// Die Peer-Installationen stammen aus den Registry-Einträgen Software\Obdenix\Hub,
    /// Software\Obdenix\Api sowie den älteren Einzelschlüsseln (HKLM, 64- und 32-Bit-Sicht).
    /// Ist die Registry oder eine Peer-appsettings.json nicht lesbar, gilt der
    /// Eigentümerbeweis als nicht erbracht.
    /// </summary>
    public static class HubDatabaseOwnership
    {
        /// <summary>
        /// The two roots hold one subkey per instance, each with its own InstallPath value; the two
        /// keys further down hold InstallPath directly.
        /// </summary>
        private const string NewHubRoot = @"Software\Obdenix\Hub";
        private const string NewApiRoot = @"Software\Obdenix\Api";
        private const string LegacyHubKey = @"Software\Obdenix Hub";
        private const string LegacyApiKey = @"Software\Obdenix Hub API";

        /// <summary>
        /// Each key is read in both views, so a key present in both views contributes its directory
        /// twice, which only repeats a comparison and does not change any result.
        /// </summary>
        private static readonly RegistryView[] Views =
        {
            RegistryView.Registry64,
            RegistryView.Registry32,
        };

        public static bool IsProvenSoleOwnerByAppSettings(string appSettingsPath)
        {
            string connectionString = RemoveHubDataTask.ReadConnectionString(appSettingsPath);
            // An empty or whitespace connection string means there is no own database, so
            // ownership counts as proven without looking at peers.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return true;
            }

            // The install directory is the folder holding appsettings.json; it is empty when the
            // path has no directory part or cannot be parsed, and then no registered directory is
            // excluded as the own one.
            string ownInstallDir = SafeDirectoryName(appSettingsPath);
            return IsProvenSoleOwner(connectionString, ownInstallDir);
        }

        public static bool IsProvenSoleOwner(string ownConnectionString, string ownInstallDir)
        {
            if (!TryGetServerDb(ownConnectionString, out string? server, out string? db))
            {
                // Eigene ConnectionString ohne DataSource+InitialCatalog: kein Owner-Beweis.
                return false;
            }

            // reliable becomes false if any registry view threw, even when some directories were
            // already collected from other keys.
            IReadOnlyList<string> peerInstallDirs = EnumeratePeerInstallDirs(ownInstallDir, out bool reliable);
            if (!reliable)
            {
                // Registry nicht vollständig lesbar: Peer-Liste unsicher, kein Owner-Beweis.
                return false;
            }

            List<string> peerConnectionStrings = new List<string>();
            foreach (string peerInstallDir in peerInstallDirs)
            {
                // A peer with a blank directory or no appsettings.json yields null with readable
                // still true and is simply left out of the comparison.
                string? peerConnectionString = ReadPeerConnectionString(peerInstallDir, out bool readable);
                if (!readable)
                {
                    // Peer nicht auswertbar: kein Owner-Beweis.
                    return false;
                }

                if (peerConnectionString != null)
                {
                    peerConnectionStrings.Add(peerConnectionString);
                }
            }

            // Peer strings lacking a data source or catalog can never match, so they never block
            // ownership.
            return !AnyPeerSharesDatabase(server!, db!, peerConnectionStrings);
        }

        /// <summary>
        /// Kennwortunabhängiger Eigentümerbeweis für den SQL-Login: wahr, wenn kein
        /// anderes installiertes HUB/API denselben SQL-Server samt Login meldet,
        /// unabhängig vom Datenbanknamen.
        /// </summary>
        public static bool IsProvenSoleLoginOwner(string ownConnectionString, string ownInstallDir)
        {
            // False when the own string is blank, unparseable or has no data source; a string
            // without User Id still passes here with an empty login.
            if (!TryGetServerLogin(ownConnectionString, out string? server, out string? login))
            {
                return false;
            }

            if (login!.Length == 0)
            {
                // Ohne User Id gibt es keinen eigenen Login, der geteilt sein könnte.
                return true;
            }

            IReadOnlyList<string> peerInstallDirs = EnumeratePeerInstallDirs(ownInstallDir, out bool reliable);
            if (!reliable)
            {
                // Registry nicht vollständig lesbar: kein Eigentümerbeweis.
                return false;
            }

            List<string> peerConnectionStrings = new List<string>();
            foreach (string peerInstallDir in peerInstallDirs)
            {
                string? peerConnectionString = ReadPeerConnectionString(peerInstallDir, out bool readable);
                if (!readable)
                {
                    return false; // Peer nicht auswertbar: kein Eigentümerbeweis.
                }

                if (peerConnectionString != null)
                {
                    peerConnectionStrings.Add(peerConnectionString);
                }
            }

            // Example: own "Server=.;User Id=hub" and a peer "Data Source=localhost;User ID=HUB"
            // both canonicalize to "(local)" and the login compares case-insensitively, so the
            // result is false.
            return !AnyPeerSharesLogin(server!, login!, peerConnectionStrings);
        }

        internal static bool AnyPeerSharesLogin(
            string ownServer,
            string ownLogin,
            IEnumerable<string> peerConnectionStrings)
        {
            var canonical = CanonicalizeDataSource(ownServer);
            foreach (string peerConnectionString in peerConnectionStrings)
            {
                // Peers using integrated authentication (empty login) are skipped, so only a
                // matching server plus a matching non-empty User Id counts as shared; the server
                // token is compared ordinally because CanonicalizeDataSource has already
                // lowercased it.
                if (TryGetServerLogin(peerConnectionString, out string? peerServer, out string? peerLogin)
                    && peerLogin!.Length > 0
                    && string.Equals(CanonicalizeDataSource(peerServer!), canonical, StringComparison.Ordinal)
                    && string.Equals(peerLogin, ownLogin, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        internal static bool TryGetServerLogin(string? connectionString, out string? server, out string? login)
        {
            server = null;
            login = null;
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }

            try
            {
                // The builder throws on malformed strings or unknown keywords; the catch turns
                // that into false instead of letting it escape.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                server = builder.DataSource;
                // Ohne User Id (integrierte Authentifizierung) wird ein leerer Login geliefert.
                login = builder.UserID ?? string.Empty;
                return !string.IsNullOrWhiteSpace(server);
            }
            catch
            {
                return false;
            }
        }

        internal static bool AnyPeerSharesDatabase(string ownServer, string ownDb, IEnumerable<string> peerConnectionStrings)
        {
            string canonicalOwnServer = CanonicalizeDataSource(ownServer);
            foreach (string peerConnectionString in peerConnectionStrings)
            {
                // The database name is compared case-insensitively, while the server token must
                // match exactly after canonicalization, so "sql01\a" and "sql01\b" count as
                // separate owners.
                if (TryGetServerDb(peerConnectionString, out string? peerServer, out string? peerDb)
                    && string.Equals(CanonicalizeDataSource(peerServer!), canonicalOwnServer, StringComparison.Ordinal)
                    && string.Equals(peerDb, ownDb, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Kanonisiert einen SqlConnectionStringBuilder.DataSource auf ein vergleichbares Server-Token:
        /// Protokoll-Präfixe (tcp:, np:, lpc:, via:, admin:) und Portkomponenten werden entfernt, bei
        /// Named-Pipe-Pfaden wird die Instanz aus dem Segment mssql$X gelesen. Lokale Namen (".", "(local)",
        /// "localhost", "127.0.0.1", "::1", leer oder der eigene Rechnername) werden zu "(local)";
        /// andere Namen werden auf ihr erstes Label gekürzt, IP-Literale bleiben unverändert.
        /// Eine benannte Instanz wird als "\instanz" angehängt.
        /// </summary>
        internal static string CanonicalizeDataSource(string? dataSource)
        {
            // Lowercasing here lets every later check and the callers' comparisons use ordinal
            // equality.
            string normalized = (dataSource ?? string.Empty).Trim().ToLowerInvariant();
            if (normalized.Length == 0)
            {
                return string.Empty;
            }

            // Only a colon after the first character is considered, and only the five listed
            // prefixes are stripped; an IPv6 host such as "fe80::1" keeps its text because "fe80"
            // is not one of them.
            int colon = normalized.IndexOf(':');
            if (colon > 0)
            {
                string prefix = normalized.Substring(0, colon);
                if (prefix == "tcp" || prefix == "np" || prefix == "lpc" || prefix == "via" || prefix == "admin")
                {
                    normalized = normalized.Substring(colon + 1);
                }
            }

            string host;
            string instance = string.Empty;
            // Named-pipe form, e.g. "np:\\srv\pipe\mssql$inst\sql\query": after the prefix is
            // stripped the segments are srv, pipe, mssql$inst, sql and query, giving host "srv"
            // and instance "inst"; a pipe path without an mssql$ segment keeps an empty instance.
            if (normalized.StartsWith(@"\\", StringComparison.Ordinal))
            {
                string[] segments = normalized.Substring(2).Split('\\');
                host = segments.Length > 0 ? segments[0] : normalized;
                foreach (var segment in segments)
                {
                    if (segment.StartsWith("mssql$", StringComparison.Ordinal))
                    {
                        instance = segment.Substring("mssql$".Length);
                    }
                }
            }
            else
            {
                int backslash = normalized.IndexOf('\\');
                // Worked example: "tcp:SQL01.corp.lan\Inst1,1433" becomes
                // "sql01.corp.lan\inst1,1433" after lowering and prefix removal, then splits into
                // host "sql01.corp.lan" and instance "inst1,1433"; the comma step further down
                // reduces the instance to "inst1".
                host = backslash >= 0 ? normalized.Substring(0, backslash) : normalized;
                instance = backslash >= 0 ? normalized.Substring(backslash + 1) : string.Empty;
            }

            // A port after a comma, as in "sql01,1433", is dropped so that the same server with
            // and without an explicit port compares equal.
            int hostComma = host.IndexOf(',');
            if (hostComma >= 0)
            {
                host = host.Substring(0, hostComma);
            }

            // Benannte Instanz beibehalten, sodass zwei Instanzen desselben Rechners
            // als getrennte Datenbankbesitzer gelten.
            int instanceComma = instance.IndexOf(',');
            if (instanceComma >= 0)
            {
                instance = instance.Substring(0, instanceComma);
            }

            // Brackets are removed so that "[::1]" matches the local list and parses as an IP
            // literal.
            host = host.Trim().Trim('[', ']');
            instance = instance.Trim();

            bool isIpLiteral = System.Net.IPAddress.TryParse(host, out _);
            // lastLabel holds the text before the first dot; for IP literals it is never used,
            // since both the machine-name test and the shortening exclude them.
            string lastLabel = host.Split('.')[0];
            // The machine-name test uses that first label, so "myhost.domain" and "myhost" are
            // both local on a machine named MYHOST; SafeMachineName yields an empty string on
            // failure, which cannot equal a non-empty label.
            bool isLocalOrEmpty = host.Length == 0
                || host == "."
                || host == "(local)"
                || host == "localhost"
                || host == "127.0.0.1"
                || host == "::1"
                || (!isIpLiteral && lastLabel == SafeMachineName());
            if (isLocalOrEmpty)
            {
                host = "(local)";
            }
            else if (!isIpLiteral)
            {
                // Nicht-lokale Namen werden auf ihr erstes Label gekürzt ("foo.lan" → "foo"),
                // sodass Kurz- und Langform desselben Servers gleich verglichen werden.
                host = lastLabel;
            }

            // Continuing the example: "sql01" is neither local nor an IP literal, so the result is
            // "sql01\inst1"; on a machine named sql01 it would be "(local)\inst1".
            return instance.Length > 0 ? host + @"\" + instance : host;
        }

        private static string SafeMachineName()
        {
            try
            {
                return Environment.MachineName.ToLowerInvariant();
            }
            catch
            {
                return string.Empty;
            }
        }

        internal static bool TryGetServerDb(string? connectionString, out string? server, out string? database)
        {
            server = null;
            database = null;
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return false;
            }

            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                server = builder.DataSource;
                database = builder.InitialCatalog;
                // True only when both parts are non-blank, so a string without Initial Catalog or
                // Database can never count as sharing a database.
                return !string.IsNullOrWhiteSpace(server) && !string.IsNullOrWhiteSpace(database);
            }
            catch
            {
                return false;
            }
        }

        private static string? ReadPeerConnectionString(string? installDir, out bool readable)
        {
            // readable stays true unless the path cannot be built or the file exists but reading
            // it throws.
            readable = true;
            if (string.IsNullOrWhiteSpace(installDir))
            {
                return null;
            }

            string appSettingsPath;
            try
            {
                appSettingsPath = Path.Combine(installDir!, "appsettings.json");
            }
            catch
            {
                // Ungültiger InstallPath: Peer nicht auswertbar.
                readable = false;
                return null;
            }

            // A missing appsettings.json is treated as a peer without a connection string, not as
            // an unreadable peer.
            if (!File.Exists(appSettingsPath))
            {
                return null;
            }

            try
            {
                // Any exception from ReadConnectionString marks the peer unreadable, which makes
                // both public checks return false.
                return RemoveHubDataTask.ReadConnectionString(appSettingsPath);
            }
            catch
            {
                // appsettings.json des Peers nicht lesbar: Peer nicht auswertbar.
                readable = false;
                return null;
            }
        }

        private static IReadOnlyList<string> EnumeratePeerInstallDirs(string ownInstallDir, out bool reliable)
        {
            reliable = true;
            List<string> candidateDirs = new List<string>();
            // The collection order does not affect the result; only the set of directories
            // gathered matters.
            CollectFromMultiRoot(NewHubRoot, candidateDirs, ref reliable);
            CollectFromMultiRoot(NewApiRoot, candidateDirs, ref reliable);
            CollectFromSingleKey(LegacyHubKey, candidateDirs, ref reliable);
            CollectFromSingleKey(LegacyApiKey, candidateDirs, ref reliable);

            List<string> peers = new List<string>();
            foreach (string dir in candidateDirs)
            {
                // If ownInstallDir is empty, nothing is excluded, and a registry entry pointing at
                // the own directory has its appsettings.json read as a peer's.
                if (!PathsEqual(dir, ownInstallDir))
                {
                    peers.Add(dir);
                }
            }

            return peers;
        }

        private static void CollectFromMultiRoot(string root, List<string> dirs, ref bool reliable)
        {
            foreach (RegistryView view in Views)
            {
                try
                {
                    using RegistryKey? baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                    using RegistryKey? rootKey = baseKey.OpenSubKey(root);
                    // A missing root key in a view is not an error and leaves reliable unchanged.
                    if (rootKey == null)
                    {
                        continue;
                    }

                    // An exception while walking subkeys marks the list unreliable but keeps
                    // directories already added from that view.
                    foreach (string subKeyName in rootKey.GetSubKeyNames())
                    {
                        using RegistryKey? instanceKey = rootKey.OpenSubKey(subKeyName);
                        // Subkeys that cannot be opened, or whose InstallPath is missing or not a
                        // string, are skipped without affecting reliable.
                        string? installPath = instanceKey?.GetValue("InstallPath") as string;
                        if (!string.IsNullOrWhiteSpace(installPath))
                        {
                            dirs.Add(installPath!);
                        }
                    }
                }
                catch
                {
                    // Unlesbare Registry-Sicht: Peer-Liste ist unvollständig.
                    reliable = false;
                }
            }
        }

        private static void CollectFromSingleKey(string keyPath, List<string> dirs, ref bool reliable)
        {
            foreach (RegistryView view in Views)
            {
                try
                {
                    using RegistryKey? baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                    using RegistryKey? key = baseKey.OpenSubKey(keyPath);
                    // As with the roots, an absent key or a non-string InstallPath contributes
                    // nothing; only an exception sets reliable to false.
                    string? installPath = key?.GetValue("InstallPath") as string;
                    if (!string.IsNullOrWhiteSpace(installPath))
                    {
                        dirs.Add(installPath!);
                    }
                }
                catch
                {
                    // Unlesbare Registry-Sicht (siehe CollectFromMultiRoot).
                    reliable = false;
                }
            }
        }

        private static bool PathsEqual(string? a, string? b)
        {
            if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
            {
                return false;
            }

            try
            {
                // Example: "C:\Hub\" and "c:\hub" match because trailing backslashes are trimmed
                // and case is ignored; relative segments such as "..\" are resolved by GetFullPath
                // first.
                return string.Equals(
                    Path.GetFullPath(a).TrimEnd('\\'),
                    Path.GetFullPath(b).TrimEnd('\\'),
                    StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // If GetFullPath throws on either path, the raw strings are compared the same way
                // but without resolving relative segments.
                return string.Equals(a.TrimEnd('\\'), b.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
            }
        }

        private static string SafeDirectoryName(string? path)
        {
            try
            {
                // Yields the empty string for null, for a root path and for a path that
                // GetDirectoryName rejects.
                return Path.GetDirectoryName(path) ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
