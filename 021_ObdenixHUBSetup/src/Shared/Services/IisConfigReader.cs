using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.HUB.Setup.Shared.Services
{
    /// <summary>
    /// Liest die IIS-Webserver-Konfiguration direkt aus
    /// %SystemRoot%\System32\inetsrv\config\applicationHost.config.
    ///
    /// * <see cref="GetSitePhysicalPath"/>: physischer Pfad einer Website.
    /// * <see cref="GetSiteNamesAt"/>: alle Websites, deren physischer Pfad einem Verzeichnis entspricht.
    /// * <see cref="GetAllSitePhysicalPaths"/>: alle konfigurierten physischen Pfade.
    /// * <see cref="GetSiteBindings"/>/<see cref="GetPortsBoundByOtherSites"/>:
    ///   HTTP/HTTPS-Bindungen einer Website bzw. die von anderen Websites belegten Ports.
    ///
    /// Ist die Datei nicht vorhanden oder nicht lesbar, meldet <c>configReadable</c> dies.
    /// </summary>
    public static class IisConfigReader
    {
        /// <summary>
        /// Under a 32-bit process on 64-bit Windows the System folder may be redirected, in which
        /// case this file is not found and config is reported unreadable.
        /// </summary>
        public static string ApplicationHostConfigPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.System),
            "inetsrv", "config", "applicationHost.config");

        /// <summary>
        /// Liefert den physischen Pfad (physicalPath) der Website <paramref name="siteName"/>, oder
        /// <c>null</c> bei fehlender/unlesbarer Konfiguration bzw. wenn die Website oder ihr
        /// physischer Pfad nicht konfiguriert ist.
        /// </summary>
        public static string? GetSitePhysicalPath(string siteName, out bool configReadable)
        {
            // Stays false for a blank site name, so callers cannot tell that case from an
            // unreadable file.
            configReadable = false;
            if (string.IsNullOrWhiteSpace(siteName))
            {
                return null;
            }

            XDocument? doc = LoadConfig();
            if (doc == null)
            {
                return null;
            }

            configReadable = true;
            // The first site whose name matches ignoring case wins; later duplicates are ignored.
            XElement? site = doc.Descendants("site").FirstOrDefault(s =>
                string.Equals((string?)s.Attribute("name"), siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                return null;
            }

            // physicalPath des virtuellen Stammverzeichnisses ("/") der Root-Application.
            return RootPhysicalPath(site);
        }

        /// <summary>
        /// Liefert alle konfigurierten Website-Namen, deren physischer Pfad exakt
        /// <paramref name="physicalPath"/> entspricht. Unter- und Nachbarpfade stimmen
        /// bewusst nicht überein.
        /// Fehlende oder unlesbare Konfiguration → leere Liste.
        /// </summary>
        public static IReadOnlyList<string> GetSiteNamesAt(string physicalPath, out bool configReadable)
        {
            configReadable = false;
            List<string> names = new();
            if (string.IsNullOrWhiteSpace(physicalPath))
            {
                return names;
            }

            XDocument? doc = LoadConfig();
            if (doc == null)
            {
                return names;
            }

            configReadable = true;
            foreach (XElement site in doc.Descendants("site"))
            {
                string? name = (string?)site.Attribute("name");
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                // RootPhysicalPath returns a full, expanded path, so physicalPath should be given
                // in full form too; no normalization is applied to it here.
                if (PathsEqual(RootPhysicalPath(site), physicalPath))
                {
                    names.Add(name!);
                }
            }

            return names;
        }

        /// <summary>
        /// Liefert den physischen Pfad des Stammverzeichnisses ("/") jeder konfigurierten Website.
        /// </summary>
        public static IReadOnlyList<string> GetAllSitePhysicalPaths(out bool configReadable)
        {
            XDocument? doc = LoadConfig();
            configReadable = doc != null;
            if (doc == null)
            {
                return Array.Empty<string>();
            }

            // Sites without a root virtual directory path are dropped, so the list can be shorter
            // than the site count.
            return doc.Descendants("site")
                .Select(RootPhysicalPath)
                .Where(p => !string.IsNullOrEmpty(p))
                .ToList()!;
        }

        /// <summary>
        /// Testbare Variante von <see cref="GetSitePhysicalPath"/> auf Basis eines XML-Strings.
        /// Fehlt die Website oder ist das XML ungültig, wird <c>null</c> geliefert.
        /// </summary>
        internal static string? GetSitePhysicalPathFromXml(string xml, string siteName)
        {
            try
            {
                XDocument doc = XDocument.Parse(xml);
                XElement? site = doc.Descendants("site").FirstOrDefault(s =>
                    string.Equals((string?)s.Attribute("name"), siteName, StringComparison.OrdinalIgnoreCase));
                return site == null ? null : RootPhysicalPath(site);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Liefert die HTTP/HTTPS-Bindungen der Website <paramref name="siteName"/>.
        /// </summary>
        public static IReadOnlyList<IisSiteBinding> GetSiteBindings(string siteName, out bool configReadable)
        {
            XDocument? doc = LoadConfig();
            configReadable = doc != null;
            if (doc == null)
            {
                return new List<IisSiteBinding>();
            }

            return BindingsFromDocument(doc, siteName);
        }

        /// <summary>
        /// Liefert je Port, der von einer anderen Website als <paramref name="siteName"/>
        /// belegt wird, den Namen dieser Website.
        /// </summary>
        public static IReadOnlyDictionary<int, string> GetPortsBoundByOtherSites(string siteName, out bool configReadable)
        {
            XDocument? doc = LoadConfig();
            configReadable = doc != null;
            if (doc == null)
            {
                return new Dictionary<int, string>();
            }

            return PortsBoundByOtherSites(doc, siteName);
        }

        internal static IReadOnlyDictionary<int, string> GetPortsBoundByOtherSitesFromXml(string xml, string siteName)
        {
            try
            {
                XDocument doc = XDocument.Parse(xml);
                return PortsBoundByOtherSites(doc, siteName);
            }
            catch
            {
                return new Dictionary<int, string>();
            }
        }

        private static IReadOnlyDictionary<int, string> PortsBoundByOtherSites(XDocument doc, string siteName)
        {
            // The first site seen for a port keeps it; later sites on the same port are not
            // recorded. IP and host header are ignored, so a port counts as taken even if the host
            // headers differ.
            Dictionary<int, string> bound = new();
            foreach (XElement site in doc.Descendants("site"))
            {
                string? other = (string?)site.Attribute("name");
                if (string.IsNullOrEmpty(other) || string.Equals(other, siteName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // BindingsFromDocument finds the first site with this name, so two sites with the
                // same name both report the first one's bindings.
                foreach (IisSiteBinding binding in BindingsFromDocument(doc, other!))
                {
                    if (!bound.ContainsKey(binding.Port))
                    {
                        bound[binding.Port] = other!;
                    }
                }
            }

            return bound;
        }

        // Testbare Variante von GetSiteBindings auf Basis eines XML-Strings.
        internal static IReadOnlyList<IisSiteBinding> GetSiteBindingsFromXml(string xml, string siteName)
        {
            try
            {
                XDocument doc = XDocument.Parse(xml);
                return BindingsFromDocument(doc, siteName);
            }
            catch
            {
                return new List<IisSiteBinding>();
            }
        }

        private static IReadOnlyList<IisSiteBinding> BindingsFromDocument(XDocument doc, string siteName)
        {
            List<IisSiteBinding> bindings = new();
            XElement? site = doc.Descendants("site").FirstOrDefault(s =>
                string.Equals((string?)s.Attribute("name"), siteName, StringComparison.OrdinalIgnoreCase));
            if (site == null)
            {
                return bindings;
            }

            foreach (XElement binding in site.Elements("bindings").Elements("binding"))
            {
                string? protocol = ((string?)binding.Attribute("protocol"))?.Trim();
                if (!string.Equals(protocol, "http", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(protocol, "https", StringComparison.OrdinalIgnoreCase))
                {
                    // net.tcp, net.pipe, msmq.formatname u. a. werden ignoriert.
                    continue;
                }

                string? info = (string?)binding.Attribute("bindingInformation");
                if (string.IsNullOrWhiteSpace(info))
                {
                    continue;
                }

                // IPv6 addresses contain colons, e.g. "[::1]:80:" splits into more parts and
                // parts[1] is not the port, so such a binding is skipped.
                string[] parts = info!.Split(':');
                // Format <IP>:<Port>:<Host>; der Port muss gültig sein.
                if (parts.Length < 2 || !int.TryParse(parts[1].Trim(), out int port) || port < 1 || port > 65535)
                {
                    continue;
                }

                int sslFlags = 0;
                string? flagsRaw = (string?)binding.Attribute("sslFlags");
                if (!string.IsNullOrWhiteSpace(flagsRaw))
                {
                    // An unparsable sslFlags value leaves 0, meaning no SNI and no central store.
                    int.TryParse(flagsRaw, out sslFlags);
                }

                bindings.Add(new IisSiteBinding(protocol!, parts[0].Trim(),
                    port, parts.Length > 2 ? parts[2].Trim() : string.Empty, sslFlags));
            }

            return bindings;
        }

        /// <summary>Vergleicht zwei Pfade ohne Groß-/Kleinschreibung und ohne abschließende Trenner.</summary>
        public static bool PathsEqual(string? a, string? b)
        {
            // Unlike the private comparer in HubDatabaseOwnership this does no path normalization;
            // trailing spaces are also trimmed.
            return !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b)
                && string.Equals(
                    a!.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, ' '),
                    b!.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, ' '),
                    StringComparison.OrdinalIgnoreCase);
        }

        private static XDocument? LoadConfig()
        {
            try
            {
                string path = ApplicationHostConfigPath;
                if (!File.Exists(path))
                {
                    return null;
                }

                // Nur lesend öffnen und Schreibzugriffe anderer (IIS) weiter zulassen.
                using FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return XDocument.Load(stream);
            }
            catch
            {
                // Nicht lesbar oder kein gültiges XML.
                return null;
            }
        }

        private static string? RootPhysicalPath(XElement site)
        {
            // Erste application mit path="/" und darin virtualDirectory mit path="/".
            string? raw = site.Elements("application")
                .Where(a => (string?)a.Attribute("path") == "/")
                .SelectMany(a => a.Elements("virtualDirectory"))
                .Where(v => (string?)v.Attribute("path") == "/")
                .Select(v => (string?)v.Attribute("physicalPath"))
                .FirstOrDefault(p => !string.IsNullOrEmpty(p));
            if (string.IsNullOrEmpty(raw))
            {
                return null;
            }

            // Umgebungsvariablen wie %SystemDrive%\inetpub\wwwroot werden aufgelöst;
            // scheitert die Normalisierung, bleibt der Rohwert.
            try
            {
                // Expanded and made absolute so it compares with full paths; e.g.
                // "%SystemDrive%\inetpub\wwwroot" becomes "C:\inetpub\wwwroot".
                return Path.GetFullPath(Environment.ExpandEnvironmentVariables(raw!));
            }
            catch
            {
                return raw;
            }
        }
    }

    /// <summary>
    /// Eine deklarierte HTTP/HTTPS-Bindung einer IIS-Website.
    /// </summary>
    public sealed class IisSiteBinding
    {
        public IisSiteBinding(string protocol, string ipAddress, int port, string host, int sslFlags)
        {
            Protocol = protocol ?? string.Empty;
            IpAddress = ipAddress ?? string.Empty;
            Port = port;
            Host = host ?? string.Empty;
            SslFlags = sslFlags;
        }

        /// <summary>IIS-Protokoll ("http"/"https").</summary>
        public string Protocol { get; }

        /// <summary>Adresse ("*"/"+"/konkrete IP) des Endpunkts.</summary>
        public string IpAddress { get; }

        /// <summary>TCP-Port, 1..65535.</summary>
        public int Port { get; }

        /// <summary>Host-Header (leer = ohne Host-Header).</summary>
        public string Host { get; }

        /// <summary>Rohe sslFlags; Bit 1 = SNI, Bit 2 = zentraler Zertifikatsspeicher.</summary>
        public int SslFlags { get; }

        public bool IsHttps => string.Equals(Protocol, "https", StringComparison.OrdinalIgnoreCase);

        public bool IsHttp => string.Equals(Protocol, "http", StringComparison.OrdinalIgnoreCase);

        /// <summary>Wahr, wenn die Bindung SNI verwendet.</summary>
        public bool IsSni => (SslFlags & 0x1) != 0;

        /// <summary>Wahr, wenn die Bindung den zentralen Zertifikatsspeicher verwendet.</summary>
        public bool UsesCentralStore => (SslFlags & 0x2) != 0;
    }
}
