namespace Obdenix.HUB.Common;

/// <summary>
/// Tells which of the two hosts is running shared code.
/// </summary>
public enum ProjectType
{
    Hub,
    HubApi,

    // Other names the shared code uses for the same two hosts: the Hub runs the MQTT server, the
    // named pipe server and the box connections.
    HUB = Hub,
    Box = Hub,
    Host = Hub,
    Obdenix = Hub,
    PublicApi = HubApi
}
