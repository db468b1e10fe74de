namespace Obdenix.Configurator.Pages;

/// <summary>One extra Kestrel endpoint listed in the endpoint editor, with its remove toggle.</summary>
public sealed class ExtraEndpointRow
{
    public string Key { get; set; }
    public string BaseText { get; set; }
    public string Scheme { get; set; }
    public int? Port { get; set; }
    public bool Removed { get; set; }
}
