namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// Geraete-Liste fuer eine bestimmte Instanz — wird im Clients-Modal des Frontends angezeigt.
/// </summary>
public class WebRuntimeInstanceClientsResponse
{
    /// <summary>Technische Instance-Id (Cluster-Routing-Schluessel).</summary>
    public string InstanceId { get; set; }

    /// <summary>
    /// Days that disconnected devices stay listed as recently seen.
    /// </summary>
    public int RetentionDays { get; set; }

    /// <summary>Anzahl der aktuell verbundenen Geraete.</summary>
    public int ConnectedCount { get; set; }

    /// <summary>Org-Lizenz-Auslastung — gleicher Block wie auf der Devices-Liste.</summary>
    public WebRuntimeLicenseUsageResponse License { get; set; } = new();

    /// <summary>Geraete (verbunden + kuerzlich gesehen).</summary>
    public List<WebRuntimeDeviceResponse> Devices { get; set; } = [ ];
}
