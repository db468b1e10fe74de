namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// Zusammenfassung der Viewer-Lizenz-Auslastung, fuer den Org-Lizenz-Block im Geraete-Modal.
/// </summary>
public class WebRuntimeLicenseUsageResponse
{
    /// <summary>True wenn eine Viewer-Lizenz gefunden wurde. Sonst sind alle Counts 0 und das Modal
    /// soll einen "nicht lizenziert"-Hinweis anzeigen.</summary>
    public bool IsLicensed { get; set; }

    /// <summary>Plan-Slots insgesamt (eine Gerätelizenz = eine Lizenz).</summary>
    public int Total { get; set; }

    // Durch Geräte belegte Lizenzen (= Geräte, die mit einer Lizenz verbunden sind).
    public int Assigned { get; set; }

    // Lizenzen, die vom Org-Plan her noch verteilbar wären (Total - Assigned).
    public int Free { get; set; }

    /// <summary>
    /// User licence counterpart of Total; Assigned and Free below follow the same rule for user
    /// licences.
    /// </summary>
    public int UserTotal { get; set; }

    public int UserAssigned { get; set; }

    public int UserFree { get; set; }
}

/// <summary>
/// Eine Instanz auf der das Geraet aktuell geoeffnet ist — wird im Plus-Popover als Liste angezeigt.
/// </summary>
public class WebRuntimeDeviceBoardResponse
{
    /// <summary>Instanz-Kurzname (z.B. "Live" / "Test").</summary>
    public string InstanceName { get; set; }

    /// <summary>Anzeigename des Projekts, in dem die Instanz liegt.</summary>
    public string ProjectName { get; set; }
}

/// <summary>
/// Ein einzelner Eintrag in der Org-weiten Geraete-Liste.
/// </summary>
public class WebRuntimeDeviceResponse
{
    /// <summary>
    /// Database key of the device record.
    /// </summary>
    public int DeviceId { get; set; }

    /// <summary>
    /// Code used to pair the device; shown in the device list.
    /// </summary>
    public string PairingCode { get; set; }

    /// <summary>Anzeigename: Manuell gesetzter Name, falls vorhanden; sonst vom Server aus UA + IP generierter.</summary>
    public string Name { get; set; }

    /// <summary>
    /// True when the device holds a device licence; IsUserLicensed covers the separate user
    /// licence.
    /// </summary>
    public bool IsLicensed { get; set; }

    /// <summary>True wenn <see cref="LicensedUserName"/> nicht null ist.</summary>
    public bool IsUserLicensed { get; set; }

    /// <summary>Username des User-Lizenz-Halters — null wenn kein User-Lizenz vergeben.</summary>
    public string LicensedUserName { get; set; }

    /// <summary>True wenn mindestens eine Socket-Verbindung vom Gerat zum Hub offen ist.</summary>
    public bool IsConnected { get; set; }

    /// <summary>True wenn das Gerat in der Warteschlange auf eine Lizenz steht (ConnectedAt gesetzt, kein LicensedAt).</summary>
    public bool IsWaitingForLicense { get; set; }

    /// <summary>Anzahl offener WebRuntime-Verbindungen — realer "Connections"-Wert in der UI.</summary>
    public int OpenInstances { get; set; }

    /// <summary>
    /// Raw client details; Browser and OperatingSystem are derived values, UserAgent below is the
    /// source text.
    /// </summary>
    public string IpAddress { get; set; }
    public string Browser { get; set; }
    public string OperatingSystem { get; set; }

    /// <summary>Optionaler Rohtext (User-Agent) — manche Clients liefern unbrauchbare Strings.</summary>
    public string UserAgent { get; set; }

    /// <summary>
    /// Preformatted timestamps, like the other date strings in these responses.
    /// </summary>
    public string FirstSeen { get; set; }
    public string LastSeen { get; set; }

    /// <summary>True wenn das Geraet aktuell auf einer Lizenz wartet.</summary>
    public bool IsWaitingNow { get; set; }

    /// <summary>
    /// Empty unless the device holds a licence.
    /// </summary>
    public string LicensedAt { get; set; }

    /// <summary>
    /// Starts empty so a device with no open boards serialises as [] rather than null.
    /// </summary>
    public List<WebRuntimeDeviceBoardResponse> Boards { get; set; } = [ ];
}

/// <summary>
/// Antwort fuer den Benutzer-Geraete-Bereich im Hub-Frontend.
/// </summary>
public class WebRuntimeDevicesResponse
{
    /// <summary>
    /// Initialised so the licence block is never null, even when no licence was found.
    /// </summary>
    public WebRuntimeLicenseUsageResponse License { get; set; } = new();

    public List<WebRuntimeDeviceResponse> Devices { get; set; } = [ ];

    /// <summary>Wie viele "letzte Aktivitaet" in Stunden die Liste abdeckt.</summary>
    public int RecentWindowHours { get; set; }

    /// <summary>
    /// Unlicensed devices left out of Devices, so the UI can say how many are hidden.
    /// </summary>
    public int HiddenUnlicensedCount { get; set; }
}
