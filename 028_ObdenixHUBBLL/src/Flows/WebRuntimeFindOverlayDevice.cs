namespace Obdenix.HUB.Flows.Models;

/// <summary>
/// A device as the find overlay of a web runtime shows it: its name and pairing code.
/// </summary>
public class WebRuntimeFindOverlayDevice
{
    public string Name { get; set; }

    public string PairingCode { get; set; }
}
