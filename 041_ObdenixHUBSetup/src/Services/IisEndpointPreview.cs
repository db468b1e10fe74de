using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// Describes the web endpoints of the IIS site that serves an installation, so the user can
/// choose which of them to take over.
///
/// <para>
/// <see cref="BuildCore"/> is the pure half: it classifies the site's bindings
/// <i>already parsed by the Shared reader</i> and decides how each is named. Everything a
/// test needs is data. The registry hop from a binding to a certificate name lives in
/// <see cref="SslBindingRegistry"/>.
/// </para>
/// </summary>
internal sealed record IisEndpointPreview
{
    /// <summary>The IIS site whose bindings are described.</summary>
    public string SiteName { get; init; } = string.Empty;

    /// <summary>The site's HTTP and HTTPS bindings, each offered or blocked.</summary>
    public IReadOnlyList<IisEndpointOffer> Endpoints { get; init; } = Array.Empty<IisEndpointOffer>();

    /// <summary>
    /// Reads the IIS site serving <paramref name="installPath"/> and describes each of its
    /// HTTP and HTTPS bindings. Null when the path is empty, no site serves it, its
    /// bindings cannot be read, or anything fails.
    /// </summary>
    public static IisEndpointPreview? TryGet(string installPath)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(installPath))
                return null;

            // comOk false means the IIS configuration itself could not be read, which is kept
            // apart from "no site at this path".
            var siteNames = IisConfigReader.GetSiteNamesAt(installPath, out var comOk);
            if (!comOk || siteNames.Count == 0)
                return null;
            // Only the first matching site is described when several serve the same path.
            var site = siteNames[0];

            var bindings = IisConfigReader.GetSiteBindings(site, out var bindingsOk);
            if (!bindingsOk)
                return null;

            // Best-effort: whether enumerating the other sites succeeded is not checked.
            var foreign = IisConfigReader.GetPortsBoundByOtherSites(site, out _);

            // The real certificate resolver is passed in as a delegate so that BuildCore stays
            // free of registry and store access.
            return BuildCore(site, bindings, foreign, (ResolveCertificate));
        }
        catch (Exception e)
        {
            // Any failure is logged and folded into null, so callers see the same result as "no
            // site".
            LogService.LogWarning($"IIS endpoint preview failed for '{installPath}': {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// The pure classification. Every HTTP and HTTPS binding is offered; an offer the service
    /// could not actually bind is blocked and unchecked — a port shared with another site, an
    /// HTTPS certificate in the Central Certificate Store, or an HTTPS certificate that
    /// cannot be found.
    /// </summary>
    internal static IisEndpointPreview BuildCore(
        string site, IReadOnlyList<IisSiteBinding> bindings,
        IReadOnlyDictionary<int, string> foreignPorts, CertLookup certLookup)
    {
        var offers = new List<IisEndpointOffer>();
        foreach (var binding in bindings)
        {
            // Bindings of other protocols are dropped entirely; they are not offered at all.
            if (!binding.IsHttp && !binding.IsHttps)
                continue;

            string? blocked = null;
            string? subject = null;
            string? store = null;
            DateTime? expiry = null;

            // The checks run in order and the first match wins. A port clash is reported ahead of
            // any certificate problem, and certLookup is never called for such a binding, so its
            // certificate fields stay null.
            if (foreignPorts != null && foreignPorts.TryGetValue(binding.Port, out var other))
            {
                blocked = $"port {binding.Port} is shared with the IIS site '{other}', which stays installed";
            }
            else if (binding.IsHttps && binding.UsesCentralStore)
            {
                // A Central Certificate Store binding is blocked before the lookup runs, so no
                // certificate is searched for it.
                blocked = "its certificate lives in the IIS Central Certificate Store, which the "
                        + "Windows service cannot use";
            }
            else if (binding.IsHttps && !certLookup(binding, out subject, out store, out expiry))
            {
                blocked = "its certificate could not be found in the machine's certificate store";
            }

            // Blocked offers are still listed, so the user sees why each one was not taken.
            // DefaultSelected is simply the inverse of BlockedReason.
            offers.Add(new IisEndpointOffer
            {
                IsHttps = binding.IsHttps,
                Port = binding.Port,
                Host = binding.Host ?? string.Empty,
                CertSubject = subject,
                CertStore = store,
                CertExpiry = expiry,
                BlockedReason = blocked,
                DefaultSelected = blocked is null,
            });
        }

        return new IisEndpointPreview { SiteName = site, Endpoints = offers };
    }

    /// <summary>
    /// Resolves a binding's certificate name and store from its SSL registration, and its
    /// expiry from the machine's certificate store. False when the binding's certificate
    /// cannot be named.
    /// </summary>
    private static bool ResolveCertificate(
        IisSiteBinding binding, out string? subject, out string? store, out DateTime? expiry)
    {
        subject = null;
        store = null;
        expiry = null;

        // Without an SSL registration there is no thumbprint, and the certificate cannot be named.
        if (!SslBindingRegistry.TryRead(binding, out var hash, out var storeName))
            return false;
        if (!CertificateSubjectResolver.TryResolve(hash, storeName, out subject, out _))
            return false;

        // The store is set only after the subject resolves, so a false return leaves all three
        // outputs null.
        store = storeName;
        try
        {
            using var x509 = new X509Store(storeName, StoreLocation.LocalMachine);
            x509.Open(OpenFlags.ReadOnly);
            // validOnly is false so that an expired or untrusted certificate is still found and
            // its expiry shown.
            var found = x509.Certificates.Find(X509FindType.FindByThumbprint, hash, validOnly: false);
            if (found.Count > 0)
                expiry = found[0].NotAfter;
        }
        catch
        {
            // The name is already resolved; a lookup that fails here costs only the expiry date.
        }
        return true;
    }

    /// <summary>
    /// Names the certificate of an HTTPS binding: its subject, store and expiry.
    /// </summary>
    internal delegate bool CertLookup(
        IisSiteBinding binding, out string? subject, out string? store, out DateTime? expiry);
}

/// <summary>A binding the installer can take over, or the reason it cannot.</summary>
internal sealed record IisEndpointOffer
{
    public bool IsHttps { get; init; }
    public int Port { get; init; }

    /// <summary>Empty when the binding has no host name.</summary>
    public string Host { get; init; } = string.Empty;

    /// <summary>Null for HTTP, which carries no certificate at all.</summary>
    public string? CertSubject { get; init; }

    public string? CertStore { get; init; }
    public DateTime? CertExpiry { get; init; }

    /// <summary>Null when the binding can actually be taken.</summary>
    public string? BlockedReason { get; init; }

    public bool DefaultSelected { get; init; }

    /// <summary>
    /// The endpoint's address; "localhost" stands in for an empty host.
    /// </summary>
    public string Url =>
        (IsHttps ? "https" : "http") + "://" + (string.IsNullOrEmpty(Host) ? "localhost" : Host) + ":" + Port;

    /// <summary>
    /// "HTTPS port 9316 (host 'hub.example') — certificate 'hub.example' (expires
    /// 2027-01-02)". The Host and certificate parts are dropped when unknown, never shown as
    /// blanks.
    /// </summary>
    public string Describe()
    {
        if (!IsHttps)
            return $"HTTP port {Port}";

        var host = string.IsNullOrEmpty(Host) ? string.Empty : $" (host '{Host}')";
        // The expiry is compared against local time. An expiry exactly equal to the current
        // instant is shown as EXPIRED.
        var cert = CertSubject is null
            ? string.Empty
            : $" — certificate '{CertSubject}'" + (CertExpiry is { } expiry
                ? expiry <= DateTime.Now
                    ? $" — EXPIRED {expiry:yyyy-MM-dd}"
                    : $" (expires {expiry:yyyy-MM-dd})"
                : string.Empty);

        return $"HTTPS port {Port}{host}{cert}";
    }
}

/// <summary>
/// Caps how many endpoints of each protocol kind can be taken over.
/// </summary>
internal static class IisEndpointSelectionCap
{
    internal static int MaxHttp => 5;

    internal static int MaxHttps => 4;

    /// <summary>
    /// Rendered under the list.
    /// </summary>
    internal static string Note =>
        $"At most {MaxHttp} HTTP and {MaxHttps} HTTPS endpoints can be taken over. " +
        "Uncheck an endpoint to select a different one instead.";

    /// <summary>
    /// Which offers start checked: the usable, default-selected ones, up to the per-kind cap,
    /// in presentation order.
    /// </summary>
    internal static IReadOnlyList<bool> CapInitialSelection(
        IReadOnlyList<(bool Usable, bool DefaultSelected, bool Https)> offers)
    {
        // This holds one flag per offer, index-aligned with the input, not a count.
        var checkedCount = new bool[offers.Count];
        var http = 0;
        var https = 0;

        for (var i = 0; i < offers.Count; i++)
        {
            var (usable, defaultSelected, isHttps) = offers[i];
            if (!usable || !defaultSelected)
                continue;
            // Each protocol kind has its own cap. Once a kind is full, later offers of that kind
            // stay unchecked while the other kind can still fill.
            if (isHttps ? https >= MaxHttps : http >= MaxHttp)
                continue;

            checkedCount[i] = true;
            // Only checked offers count toward the cap, so with 6 eligible HTTP offers the first 5
            // are checked and the sixth is not.
            if (isHttps) https++; else http++;
        }
        return checkedCount;
    }

    /// <summary>
    /// True when one more check would exceed this protocol kind's cap.
    /// </summary>
    internal static bool ProtocolAtCap(int checkedCount, bool https) =>
        checkedCount >= (https ? MaxHttps : MaxHttp);
}
