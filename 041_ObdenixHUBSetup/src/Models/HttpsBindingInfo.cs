namespace Obdenix.HUB.Setup.Models;

/// <summary>
/// The HTTPS endpoint of one product in the install plan: its port and where its certificate comes
/// from (a PFX file, a certificate store subject, or the binding already configured).
/// </summary>
public sealed record HttpsBindingInfo
{
    public string Port { get; init; } = string.Empty;
    public bool PortExplicit { get; init; }
    public string PfxPath { get; init; } = string.Empty;
    public string PfxPassword { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public bool KeepExisting { get; init; }

    /// <summary>True when the certificate is taken from the store by subject rather than from a PFX file.</summary>
    public bool FromStore => string.IsNullOrEmpty(PfxPath) && !string.IsNullOrEmpty(Subject);
}
