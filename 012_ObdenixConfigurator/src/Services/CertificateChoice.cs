using System.Security.Cryptography.X509Certificates;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.Configurator.Services;

/// <summary>
/// One certificate the user may pick for a side: either an existing PFX file, or a certificate
/// already present in the Windows certificate store.
/// </summary>
public sealed class CertificateChoice
{
    /// <summary>Subject of a certificate already in the store.</summary>
    public string? StoreSubject { get; set; }

    public string? PfxPath { get; set; }
    public string? PfxPassword { get; set; }

    /// <summary>True when the choice is a store certificate picked by subject; false when it is a PFX file.</summary>
    public bool IsStore => StoreSubject != null;
}
