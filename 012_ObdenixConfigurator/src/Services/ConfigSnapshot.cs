/*
 * Reads the hub and API appsettings files into snapshots used for display and editing. Load builds
 * one SideSnapshot per present side through LoadSide. LoadSide records whether the file exists and
 * parses, and keeps the error text rather than throwing. ReadValues then picks out the connection
 * string, the site flags, urls and each Kestrel endpoint. All key lookups go through Resolve,
 * which matches names ignoring case, and endpoint ports come from PortFromUrl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.Configurator.Services;

/// <summary>
/// One entry of Kestrel:Endpoints. The certificate getters re-read Raw on each call and return null
/// when the Certificate object or the value is missing or is not a string.
/// </summary>
public sealed class EndpointInfo
{
    public string Key { get; set; }
    public string? Url { get; set; }
    /// <summary>
    /// Null when the Url has no parsable port after its scheme.
    /// </summary>
    public int? Port { get; set; }
    public bool IsHttpsScheme { get; set; }
    /// <summary>The whole endpoint object (Url + optional Certificate).</summary>
    public JsonObject? Raw { get; set; }

    public bool HasCertificate =>
        ConfigSnapshot.Resolve(Raw, "Certificate") is JsonObject;

    public string? CertificateSubject
    {
        get { try { return (ConfigSnapshot.Resolve(ConfigSnapshot.Resolve(Raw, "Certificate") as JsonObject, "Subject")?.GetValue<string>()); } catch { return null; } }
    }

    public string? CertificatePath
    {
        get { try { return (ConfigSnapshot.Resolve(ConfigSnapshot.Resolve(Raw, "Certificate") as JsonObject, "Path")?.GetValue<string>()); } catch { return null; } }
    }
}

/// <summary>
/// Exists, Parseable and ParseError record how far loading got: a missing file leaves both flags
/// false, and a parse failure sets only Exists. The value properties are filled only after
/// Parseable is set.
/// </summary>
public sealed class SideSnapshot
{
    public string? AppSettingsPath { get; set; }
    /// <summary>
    /// Key of the plain HTTP endpoint. For example, a hub file whose Http Url ends in :5000 gives
    /// EffectiveHttpPort 5000; without that endpoint the port is 20588.
    /// </summary>
    public string HttpEndpointKey { get; set; }
    public int DefaultHttpPort { get; set; }

    public bool Exists { get; set; }
    public bool Parseable { get; set; }
    public string? ParseError { get; set; }
    /// <summary>Raw file text (for the smart editor's Raw JSON tab).</summary>
    public string? RawText { get; set; }

    public string? UrlsValue { get; set; }
    public string? ConnectionString { get; set; }
    /// <summary>
    /// Null when the setting is absent or cannot be read as a boolean, unlike WindowsSsoEnabled,
    /// which falls back to false.
    /// </summary>
    public bool? IsPrincipalContextTypeMachine { get; set; }
    public bool WindowsSsoEnabled { get; set; }
    public List<EndpointInfo> Endpoints { get; } = new();

    /// <summary>The HTTP listener endpoint (Http for Hub, Default for API); null when absent.</summary>
    public EndpointInfo? HttpEndpoint =>
        Endpoints.FirstOrDefault(e => string.Equals(e.Key, HttpEndpointKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Found by the fixed key Https, ignoring case, whatever scheme its URL uses.
    /// </summary>
    public EndpointInfo? HttpsEndpoint =>
        Endpoints.FirstOrDefault(e => string.Equals(e.Key, "Https", StringComparison.OrdinalIgnoreCase));

    /// <summary>Effective listener port: configured Kestrel port, else the documented default.</summary>
    public int EffectiveHttpPort => HttpEndpoint?.Port ?? DefaultHttpPort;

    /// <summary>True when Kestrel.Endpoints exists in the file.
    /// False = the listener comes from --urls / ASPNETCORE_URLS / the code default.</summary>
    public bool HasKestrelSection { get; set; }

    /// <summary>
    /// Ports of every endpoint that has one, in file order; duplicates are kept.
    /// </summary>
    public IEnumerable<int> AllConfiguredPorts =>
        Endpoints.Where(e => e.Port.HasValue).Select(e => e.Port!.Value);
}

/// <summary>
/// Raw (full-fidelity) view of an appsettings.json for the services page and
/// the smart editor. Keys are kept as-is (casing/order) — fields are resolved
/// CASE-INSENSITIVELY so both PascalCase and camelCase configs work.
/// </summary>
public sealed class ConfigSnapshot
{
    public SideSnapshot? Hub { get; private set; }
    public SideSnapshot? Api { get; private set; }

    /// <summary>
    /// A null installation or side leaves that snapshot null. The hub uses endpoint key Http with
    /// default port 20588, and the API uses Default with 20688.
    /// </summary>
    public static ConfigSnapshot Load(InstallationVm? installation)
    {
        var snap = new ConfigSnapshot();
        if (installation?.Hub != null)
            snap.Hub = LoadSide(installation.Hub.AppSettingsPath, httpKey: "Http", defaultPort: 20588);
        if (installation?.Api != null)
            snap.Api = LoadSide(installation.Api.AppSettingsPath, httpKey: "Default", defaultPort: 20688);
        return snap;
    }

    private static SideSnapshot LoadSide(string? appSettingsPath, string httpKey, int defaultPort)
    {
        var side = new SideSnapshot { AppSettingsPath = appSettingsPath, HttpEndpointKey = httpKey, DefaultHttpPort = defaultPort };
        try
        {
            // File.Exists returns false for a null path, so a missing path is reported the same
            // way as a missing file.
            if (!File.Exists(appSettingsPath))
            {
                side.ParseError = "The file does not exist.";
                return side;
            }
            side.Exists = true;
            side.RawText = File.ReadAllText(appSettingsPath!);
            // On a parse failure RawText stays set, so the text is still available while every
            // parsed value stays empty.
            if (!JsonConfigFile.TryParse(side.RawText, out var root, out var error))
            {
                side.ParseError = error;
                return side;
            }
            side.Parseable = true;
            ReadValues(side, root!);
        }
        catch (Exception ex)
        {
            // Read and lookup errors end here, and the snapshot is returned with whatever was
            // filled before the failure.
            side.ParseError = ex.Message;
            LogService.LogWarning($"Could not read '{appSettingsPath}': {ex.Message}");
        }
        return side;
    }

    private static void ReadValues(SideSnapshot side, JsonObject root)
    {
        // Resolution case-insensitive: hub writes PascalCase, api may write camelCase.
        var connStrings = Resolve(root, "ConnectionStrings") as JsonObject;
        // Resolve returns null for a null parent, so a missing section makes each value below it
        // null instead of throwing.
        var siteSettings = Resolve(root, "SiteSettings") as JsonObject;

        side.UrlsValue = TryString(Resolve(root, "urls"));
        side.ConnectionString = TryString(Resolve(connStrings, "ObdenixConnection"));
        side.IsPrincipalContextTypeMachine = TryBool(Resolve(siteSettings, "IsPrincipalContextTypeMachine"));
        side.WindowsSsoEnabled = TryBool(Resolve(siteSettings, "WindowsSsoEnabled")) ?? false;

        var kestrel = Resolve(root, "Kestrel") as JsonObject;
        var endpoints = Resolve(kestrel, "Endpoints") as JsonObject;
        // HasKestrelSection is set whenever an Endpoints object exists, even if it holds no object
        // entries.
        if (endpoints != null)
        {
            side.HasKestrelSection = true;
            foreach (var kv in endpoints)
            {
                if (kv.Value is not JsonObject ep) continue;
                var urlNode = Resolve(ep, "Url");
                var url = TryString(urlNode);
                // Raw is a deep clone, so the EndpointInfo shares no nodes with the parsed
                // document.
                side.Endpoints.Add(new EndpointInfo
                {
                    Key = kv.Key,
                    Url = url,
                    Port = PortFromUrl(url),
                    IsHttpsScheme = url != null && url.StartsWith("https:", StringComparison.OrdinalIgnoreCase),
                    Raw = (JsonObject)ep.DeepClone()
                });
            }
        }
    }

    /// <summary>Case-insensitive JSON property lookup.</summary>
    internal static JsonNode? Resolve(JsonObject? parent, string key)
    {
        // Returns the first key in document order that matches, ignoring case.
        if (parent == null) return null;
        foreach (var kv in parent)
            if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase))
                return kv.Value;
        return null;
    }

    /// <summary>
    /// Non-string values fall back to their JSON text; for example, a numeric 5 becomes "5".
    /// </summary>
    private static string? TryString(JsonNode? node)
    {
        if (node == null) return null;
        try { return node.GetValue<string>(); } catch { return node.ToString(); }
    }

    /// <summary>
    /// Accepts a JSON boolean or a string that bool.TryParse reads, such as "True"; anything else
    /// gives null.
    /// </summary>
    private static bool? TryBool(JsonNode? node)
    {
        if (node == null) return null;
        try { return node.GetValue<bool>(); }
        catch { return bool.TryParse(node.ToString(), out var b) ? b : null; }
    }

    internal static int? PortFromUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var colon = url.LastIndexOf(':');
        if (colon <= url.IndexOf("://", StringComparison.Ordinal) + 2) return null;
        return int.TryParse(url[(colon + 1)..].TrimEnd('/'), out var p) ? p : null;
    }
}
