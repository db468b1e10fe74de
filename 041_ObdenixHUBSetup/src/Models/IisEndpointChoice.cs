namespace Obdenix.HUB.Setup.Models;

/// <summary>An endpoint of a legacy IIS site chosen to be taken over by the service.</summary>
public sealed class IisEndpointChoice
{
    public bool Https { get; set; }
    public string Port { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    public string CertSubject { get; set; } = string.Empty;
    public string CertStore { get; set; } = string.Empty;
}
