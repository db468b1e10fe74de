namespace Obdenix.HUB.BLL.Constants;

/// <summary>
/// Settings of the hub application that services read statically; the host sets them from its
/// configuration at start.
/// </summary>
public static class ApplicationConstants
{
    public static class ApplicationSettingsParams
    {
        /// <summary>Serial number of the hub's own certificate, which signs the certificate bundles for boxes.</summary>
        public static string CertificateSerialNumber { get; set; }
    }
}
