using System;

namespace Obdenix.ManagementService.CertificateManagement;

/// <summary>
/// One certificate the management service installed, as kept in its list; StoreName is the
/// number of the System.Security.Cryptography.X509Certificates.StoreName as text.
/// </summary>
public class Certificate
{
    public string StoreName { get; set; }
    public string Issuer { get; set; }
    public string Subject { get; set; }
    public DateTime NotAfter { get; set; }
    public DateTime NotBefore { get; set; }
    public string Thumbprint { get; set; }
}
