using System.IO;
using Obdenix.HUB.Setup.Services;
using Obdenix.HUB.Setup.Tasks;

namespace Obdenix.Configurator.Services;

/// <summary>
/// One side (Hub or Api) of a registered installation, with the values read from its registry entry,
/// its folder and its appsettings.
/// </summary>
public sealed class InstalledSide
{
    public string? InstallId { get; set; }
    public string InstallPath { get; set; }
    public string Version { get; set; }

    /// <summary>
    /// The version read from the side's executable, or Version when that file cannot be read.
    /// </summary>
    public string? ProductVersion { get; set; }
    public DateTime LastWriteUtc { get; set; }
    public string AppSettingsPath { get; set; }

    /// <summary>The Windows service backing this side, or null when none was found.</summary>
    public string? ServiceName { get; set; }

    /// <summary>web.config is present, so the side is run by IIS (legacy layout).</summary>
    public bool IsIisEra { get; set; }

    /// <summary>
    /// The configured SQL SERVER in canonical form: localhost/./(local)/loopback/machine names all map to
    /// LOCALHOST. Null when the connection string is unreadable or carries the dummy placeholder.
    /// </summary>
    public string? CanonicalServer { get; set; }

    /// <summary>The configured database name, or null when unreadable.</summary>
    public string? Database { get; set; }

    /// <summary>True when the connection string is the literal unconfigured placeholder.</summary>
    public bool HasDummyConnectionString { get; set; }
}

/// <summary>One HUB installation and its paired API side. <see cref="Api"/> is null when no API is paired.</summary>
public sealed class InstallationVm
{
    public InstalledSide? Hub { get; set; }
    public InstalledSide? Api { get; set; }

    /// <summary>Stable key across a reload: the registry InstallId GUID, falling back to the path identity.</summary>
    public string InstallKey => (Hub ?? Api)!.InstallId
        ?? "path-" + PathIdentity.HashOf((Hub ?? Api)!.InstallPath);

    public string DisplayName
    {
        get
        {
            InstalledSide side = Hub ?? Api!;
            // Version is prefixed with a space only when present, so an unknown version adds
            // nothing to the name.
            string version = string.IsNullOrEmpty(side.ProductVersion) ? "" : $" {side.ProductVersion}";
            if (Hub != null && Api != null)
            {
                return $"Obdenix Hub{version}  {Hub.InstallPath}  (+ API)";
            }
            if (Hub != null)
            {
                return $"Obdenix Hub{version}  {Hub.InstallPath}  (no API paired)";
            }
            return $"Obdenix Hub API{version}  {Api!.InstallPath}  (API only)";
        }
    }

    public override string ToString() => DisplayName;
}

/// <summary>Discovers existing Hub/API installations and pairs each HUB with its API side.</summary>
public static class InstallationInventory
{
    public const string HubExeName = "Obdenix.HUB.exe";
    public const string ApiExeName = "Obdenix.HUB.Public.Api.exe";

    /// <summary>
    /// Enumerates both registries, reads each side's install record, service and database, then pairs
    /// the sides. Order of the result follows the Hub entries.
    /// </summary>
    public static List<InstallationVm> Discover()
    {
        List<InstalledSide> hubs = SidesOf("Software\\Obdenix\\Hub", HubExeName);
        List<InstalledSide> apis = SidesOf("Software\\Obdenix\\Api", ApiExeName);
        return Pair(hubs, apis);
    }

    /// <summary>
    /// Describes ONE location the user picked: the single side whose exe lives there.
    /// Null when the folder holds neither exe.
    /// </summary>
    public static InstallationVm? ClassifyBrowsedFolder(string folder)
    {
        string normalized = PathIdentity.Normalize(folder);
        bool hasHub = File.Exists(Path.Combine(normalized, HubExeName));
        bool hasApi = File.Exists(Path.Combine(normalized, ApiExeName));
        if (!hasHub && !hasApi)
        {
            return null;
        }
        Obdenix.HUB.Setup.Services.InstallIdService.InstalledEntry? entry =
            InstallIdService.FindByInstallPath(hasHub ? "Software\\Obdenix\\Hub" : "Software\\Obdenix\\Api", normalized);
        InstalledSide side = new()
        {
            InstallId = entry?.InstallId,
            InstallPath = normalized,
            Version = entry?.Version ?? "",
            LastWriteUtc = entry?.LastWriteUtc ?? default,
            AppSettingsPath = Path.Combine(normalized, "appsettings.json"),
        };
        FillSideDetails(side, hasHub ? HubExeName : ApiExeName);
        return hasHub
            ? new InstallationVm { Hub = side, Api = null }
            : new InstallationVm { Hub = null, Api = side };
    }

    private static List<InstalledSide> SidesOf(string regRoot, string exeName)
    {
        List<InstalledSide> sides = [];
        // Entries with a blank or missing folder are skipped without a warning.
        foreach (InstallIdService.InstalledEntry entry in InstallIdService.Enumerate(regRoot))
        {
            if (string.IsNullOrWhiteSpace(entry.InstallPath) || !Directory.Exists(entry.InstallPath))
            {
                continue;
            }
            string appSettingsPath = Path.Combine(entry.InstallPath, "appsettings.json");
            try
            {
                InstalledSide side = new()
                {
                    InstallId = entry.InstallId,
                    // The registry's InstallPath is canonicalized ONCE, here — so a file:// hand-off
                    // can match it exactly and no downstream path (connection key, manifest lookup) sees a
                    // trailing-slash spelling of the same folder.
                    InstallPath = PathIdentity.Normalize(entry.InstallPath),
                    Version = entry.Version,
                    LastWriteUtc = entry.LastWriteUtc,
                    AppSettingsPath = appSettingsPath,
                };
                FillSideDetails(side, exeName);
                sides.Add(side);
            }
            catch (Exception error)
            {
                // A failure reading one entry drops only that side; discovery goes on.
                LogService.LogWarning($"Skipping installation '{entry.InstallPath}': {error.Message}");
            }
        }
        return sides;
    }

    private static void FillSideDetails(InstalledSide side, string exeName)
    {
        side.IsIisEra = File.Exists(Path.Combine(side.InstallPath, "web.config"));

        // The product version comes from the side's own executable, not from the registry: one Hub
        // version writes both sides' Version, so it cannot tell them apart.
        side.ProductVersion = ProductVersionReader.TryReadVersion(side.InstallPath, exeName)
            ?? (string.IsNullOrWhiteSpace(side.Version) ? null : side.Version);

        // The service is looked up by the side's install path and executable.
        try
        {
            side.ServiceName = ResolveServiceNamesTask.FindServiceNameForPath(side.InstallPath, exeName);
        }
        catch (Exception error)
        {
            // A failed lookup leaves ServiceName null, the same as when no service is found.
            LogService.LogWarning($"Service lookup failed for '{side.InstallPath}': {error.Message}");
        }

        string? connectionString = DatabaseService.TryReadConnectionString(side.AppSettingsPath);
        // The literal placeholder is the dummy (first-install marker), plus the substring test
        // for its other casing variants.
        side.HasDummyConnectionString = connectionString is not null
            && (connectionString == "Server=localhost\\SQLEXPRESS;Initial Catalog=<ObdenixHUB>;Integrated Security=False;User ID=<dummy>;Password='<dummy>';Persist Security Info=True;TrustServerCertificate=True;Max Pool Size=100"
                || connectionString.IndexOf("<dummy>", StringComparison.OrdinalIgnoreCase) >= 0);

        if (!side.HasDummyConnectionString && DatabaseService.TryReadDatabaseTarget(side.AppSettingsPath, out string? server, out string? database))
        {
            side.CanonicalServer = CanonicalizeServer(server);
            side.Database = database;
        }
    }

    /// <summary>
    /// Pairs HUB sides with API sides. A HUB without an API yields a (hub, null) entry; an API without a
    /// HUB yields its own entry. Candidate API sides must share the HUB's canonical server AND database;
    /// a tie is broken by method 1 (sibling folder) and then by the most recently written entry.
    /// </summary>
    private static List<InstallationVm> Pair(List<InstalledSide> hubs, List<InstalledSide> apis)
    {
        // Hubs are processed in path order, so when several hubs compete for the same API the
        // result is the same on every run.
        List<InstalledSide> hubSides = [.. hubs.OrderBy(h => h.InstallPath, StringComparer.OrdinalIgnoreCase)];
        List<InstalledSide> unusedApis = [.. apis];
        Dictionary<InstalledSide, InstalledSide> pairedApi = [];

        // Pass 1: method 1 — a candidate whose folder is a sibling of the HUB folder, on the same database.
        foreach (InstalledSide hub in hubSides)
        {
            // Newest LastWriteUtc wins; a path tie-break keeps equal timestamps deterministic.
            InstalledSide? match = CandidatesFor(hub, unusedApis)
                .Where(a => IsSiblingApiFolder(hub.InstallPath, a.InstallPath))
                .OrderByDescending(a => a.LastWriteUtc)
                .ThenBy(a => a.InstallPath, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            if (match != null)
            {
                pairedApi[hub] = match;
                unusedApis.Remove(match);
            }
        }

        // Pass 2: method 2 — a candidate matching the database/server; the newest wins ties.
        foreach (InstalledSide hub in hubSides)
        {
            // Pass 2 runs only after every hub has had its sibling chance, so a sibling API is
            // never taken by an earlier hub's database match.
            if (pairedApi.ContainsKey(hub))
            {
                continue;
            }
            InstalledSide? match = CandidatesFor(hub, unusedApis)
                .OrderByDescending(a => a.LastWriteUtc)
                .ThenBy(a => a.InstallPath, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            if (match != null)
            {
                pairedApi[hub] = match;
                unusedApis.Remove(match);
            }
        }

        List<InstallationVm> result = [];
        foreach (InstalledSide hub in hubSides)
        {
            result.Add(new InstallationVm { Hub = hub, Api = pairedApi.TryGetValue(hub, out InstalledSide? api) ? api : null });
        }
        // Unpaired APIs come after all hubs and keep their registry order.
        foreach (InstalledSide api in unusedApis)
        {
            result.Add(new InstallationVm { Hub = null, Api = api });
        }
        return result;
    }

    /// <summary>API sides that are candidates for a HUB: same canonical server and same database.</summary>
    private static IEnumerable<InstalledSide> CandidatesFor(InstalledSide hub, List<InstalledSide> unusedApis)
    {
        // A hub with no known server never pairs, even with an API that also lacks a server.
        if (hub.CanonicalServer == null)
        {
            return [];
        }
        return unusedApis.Where(a =>
            a.CanonicalServer == hub.CanonicalServer &&
            string.Equals(a.Database, hub.Database, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>True when the API folder is the HUB folder's sibling: same parent, "&lt;HubName&gt;Api".</summary>
    private static bool IsSiblingApiFolder(string hubPath, string apiPath)
    {
        string? hubParent = Path.GetDirectoryName(hubPath);
        string? apiParent = Path.GetDirectoryName(apiPath);
        if (!string.Equals(hubParent, apiParent, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        string hubName = Path.GetFileName(hubPath);
        string apiName = Path.GetFileName(apiPath);
        // Example: "C:\\P\\Hub" and "C:\\P\\HubApi" are siblings; "C:\\Q\\HubApi" is not.
        return string.Equals(apiName, hubName + "Api", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Canonical SQL SERVER identity for matching: Server= tcp: prefix removed, instance preserved,
    /// local-host spellings (., (local), localhost, 127.0.0.1, machine name) all mapped to LOCALHOST.
    /// Null for an empty server. Exposed for verification.
    /// </summary>
    internal static string? CanonicalizeServer(string? server)
    {
        if (string.IsNullOrWhiteSpace(server))
        {
            return null;
        }
        string value = server.Trim();
        if (value.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
        {
            value = value[4..];
        }

        string host = value;
        string instance = "";
        // The instance or port suffix starts at the first '\\' or ','; "tcp:.\\SQLEXPRESS" gives
        // "LOCALHOST\\SQLEXPRESS", and "srv,1433" keeps ",1433".
        int instanceOffset = value.IndexOfAny(['\\', ',']);
        if (instanceOffset >= 0)
        {
            host = value[..instanceOffset];
            instance = value[instanceOffset..];
        }

        if (host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase)
            || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host == "127.0.0.1"
            || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
        {
            host = "LOCALHOST";
        }
        // Upper-casing makes the result comparable with ordinal equality.
        return (host + instance).ToUpperInvariant();
    }
}
