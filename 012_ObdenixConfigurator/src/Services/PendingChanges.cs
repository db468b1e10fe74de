using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.Configurator.Services;

/// <summary>
/// The edits made to the loaded installation since the last load or apply. Nothing here touches
/// the disk; <see cref="ApplyPipeline"/> writes them. A null value means "not edited": the pages
/// then show the snapshot's value.
/// </summary>
public sealed class PendingChanges
{
    private static readonly IReadOnlyCollection<string> None = Array.Empty<string>();
    private readonly ConfigSnapshot _snapshot;

    public PendingChanges(ConfigSnapshot snapshot) => _snapshot = snapshot;

    /// <summary>Raised after every change of the pending state.</summary>
    public event Action Changed;

    public int? HubHttpPort { get; private set; }
    public bool? HubHttpsEnabled { get; private set; }
    public int? HubHttpsPort { get; private set; }
    /// <summary>A newly chosen certificate; null keeps the configured one.</summary>
    public CertificateChoice HubCertificate { get; private set; }
    public IReadOnlyCollection<string> HubRemovedEndpoints { get; private set; } = None;
    public bool HubEndpointsDirty { get; private set; }

    public int? ApiHttpPort { get; private set; }
    public bool? ApiHttpsEnabled { get; private set; }
    public int? ApiHttpsPort { get; private set; }
    public CertificateChoice ApiCertificate { get; private set; }
    public IReadOnlyCollection<string> ApiRemovedEndpoints { get; private set; } = None;
    public bool ApiEndpointsDirty { get; private set; }

    /// <summary>A whole replacement text for a settings file, typed in the raw editor.</summary>
    public string RawHubText { get; private set; }
    public string RawApiText { get; private set; }
    public bool HasRawHubOverride => RawHubText != null && RawHubText != _snapshot?.Hub?.RawText;
    public bool HasRawApiOverride => RawApiText != null && RawApiText != _snapshot?.Api?.RawText;

    /// <summary>The Hub's database connection string (ConnectionStrings:ObdenixConnection).</summary>
    public string HubConnectionString { get; private set; }
    /// <summary>True for local users, false for directory users (SiteSettings:IsPrincipalContextTypeMachine).</summary>
    public bool? HubPrincipalContextMachine { get; private set; }

    public bool HubConnectionDirty => HubConnectionString != null && HubConnectionString != _snapshot?.Hub?.ConnectionString;
    public bool HubAuthenticationDirty => HubPrincipalContextMachine != null && HubPrincipalContextMachine != _snapshot?.Hub?.IsPrincipalContextTypeMachine;

    public void SetHubEndpoints(int httpPort, bool httpsEnabled, int? httpsPort, CertificateChoice certificate, IReadOnlyCollection<string> removed)
    {
        HubHttpPort = httpPort;
        HubHttpsEnabled = httpsEnabled;
        HubHttpsPort = httpsPort;
        HubCertificate = certificate;
        HubRemovedEndpoints = removed ?? None;
        HubEndpointsDirty = EndpointsDiffer(_snapshot?.Hub, httpPort, httpsEnabled, httpsPort, certificate, HubRemovedEndpoints);
        Changed?.Invoke();
    }

    public void SetApiEndpoints(int httpPort, bool httpsEnabled, int? httpsPort, CertificateChoice certificate, IReadOnlyCollection<string> removed)
    {
        ApiHttpPort = httpPort;
        ApiHttpsEnabled = httpsEnabled;
        ApiHttpsPort = httpsPort;
        ApiCertificate = certificate;
        ApiRemovedEndpoints = removed ?? None;
        ApiEndpointsDirty = EndpointsDiffer(_snapshot?.Api, httpPort, httpsEnabled, httpsPort, certificate, ApiRemovedEndpoints);
        Changed?.Invoke();
    }

    public void SetRawHubText(string text)
    {
        RawHubText = text;
        Changed?.Invoke();
    }

    public void SetRawApiText(string text)
    {
        RawApiText = text;
        Changed?.Invoke();
    }

    public void SetHubConnectionString(string connectionString)
    {
        HubConnectionString = connectionString;
        Changed?.Invoke();
    }

    public void SetHubPrincipalContextMachine(bool localUsers)
    {
        HubPrincipalContextMachine = localUsers;
        Changed?.Invoke();
    }

    public bool HubDirty => HubEndpointsDirty || HasRawHubOverride || HubConnectionDirty || HubAuthenticationDirty;
    public bool ApiDirty => ApiEndpointsDirty || HasRawApiOverride;

    public int ChangeCount => Describe().Count;

    public bool HasChanges => ChangeCount > 0;

    /// <summary>One line per pending change, for the apply bar and the apply dialog.</summary>
    public List<string> Describe()
    {
        var lines = new List<string>();
        // A raw edit replaces the whole file, so the structured edits of that file are not listed.
        if (HasRawHubOverride) lines.Add("Hub: the configuration file is replaced by the raw edit");
        else
        {
            if (HubEndpointsDirty) lines.Add("Hub: " + DescribeEndpoints(HubHttpPort, HubHttpsEnabled, HubHttpsPort, HubCertificate, HubRemovedEndpoints));
            if (HubConnectionDirty) lines.Add("Hub: the database connection changes");
            if (HubAuthenticationDirty) lines.Add("Hub: users sign in with " + (HubPrincipalContextMachine == true ? "local Windows accounts" : "directory accounts"));
        }
        if (HasRawApiOverride) lines.Add("API: the configuration file is replaced by the raw edit");
        else if (ApiEndpointsDirty) lines.Add("API: " + DescribeEndpoints(ApiHttpPort, ApiHttpsEnabled, ApiHttpsPort, ApiCertificate, ApiRemovedEndpoints));
        return lines;
    }

    /// <summary>The services that must restart to take the changes.</summary>
    public AffectedServices Affected()
        => (HubDirty ? AffectedServices.Hub : AffectedServices.None) | (ApiDirty ? AffectedServices.Api : AffectedServices.None);

    /// <summary>False with the reason when the changes cannot be written as they are.</summary>
    public bool CanApply(out string blocker)
    {
        blocker = null;
        if (HasRawHubOverride && !JsonConfigFile.TryParse(RawHubText, out _, out var hubError))
            blocker = "The Hub configuration text is not valid: " + hubError;
        else if (HasRawApiOverride && !JsonConfigFile.TryParse(RawApiText, out _, out var apiError))
            blocker = "The API configuration text is not valid: " + apiError;
        return blocker == null;
    }

    public void DiscardAll()
    {
        HubHttpPort = ApiHttpPort = null;
        HubHttpsEnabled = ApiHttpsEnabled = null;
        HubHttpsPort = ApiHttpsPort = null;
        HubCertificate = ApiCertificate = null;
        HubRemovedEndpoints = ApiRemovedEndpoints = None;
        HubEndpointsDirty = ApiEndpointsDirty = false;
        RawHubText = RawApiText = null;
        HubConnectionString = null;
        HubPrincipalContextMachine = null;
        Changed?.Invoke();
    }

    private static bool EndpointsDiffer(SideSnapshot side, int httpPort, bool httpsEnabled, int? httpsPort,
        CertificateChoice certificate, IReadOnlyCollection<string> removed)
    {
        if (side == null) return false;
        if (httpPort != side.EffectiveHttpPort || removed.Count > 0 || httpsEnabled != (side.HttpsEndpoint != null)) return true;
        return httpsEnabled && (httpsPort != side.HttpsEndpoint?.Port || certificate != null);
    }

    private static string DescribeEndpoints(int? httpPort, bool? httpsEnabled, int? httpsPort,
        CertificateChoice certificate, IReadOnlyCollection<string> removed)
    {
        var text = "HTTP port " + httpPort;
        if (httpsEnabled == true)
        {
            text += ", HTTPS port " + httpsPort;
            if (certificate != null) text += certificate.IsStore ? " with the store certificate " + certificate.StoreSubject : " with a PFX certificate";
        }
        else
        {
            text += ", HTTPS off";
        }
        if (removed.Count > 0) text += ", removing " + string.Join(", ", removed);
        return text;
    }
}
