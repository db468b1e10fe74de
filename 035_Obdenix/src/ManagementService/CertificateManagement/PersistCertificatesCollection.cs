/*
 * Holds the hub and visualization certificate lists, which are serialized together as one JSON
 * object; the constructor starts both empty, so neither is null.
 */
namespace Obdenix.ManagementService.CertificateManagement;

public class PersistCertificatesCollection
{
    public List<Certificate> HubCertificates { get; set; }
    public List<Certificate> VisualizationCertificates { get; set; }

    public PersistCertificatesCollection()
    {
        HubCertificates = new List<Certificate>();
        VisualizationCertificates = new List<Certificate>();
    }
}
