namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// Ein einzelner Eintrag in der Benutzer-Liste des User-Modus-Manage-Modals im Frontend.
/// </summary>
public class WebRuntimeUserResponse
{
    /// <summary>
    /// Database key of the user.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>
    /// Login name shown in the list.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Erste UserGroup des Users — bei mehreren Gruppen wird die mit kleinster UserGroupId genommen.
    /// Anzeigename ist die UserGroup.Name (ohne Group-Prefix wie in der Geraete-DTO).
    /// </summary>
    public string UserGroupName { get; set; }

    /// <summary>
    /// Id of the group named in UserGroupName; null when the user belongs to no group.
    /// </summary>
    public int? UserGroupId { get; set; }

    /// <summary>
    /// True wenn der User eine aktive Loginlizenz hat (UserWebruntimeLicense.LicenseActive = 1).
    /// </summary>
    public bool IsLicensed { get; set; }

    /// <summary>
    /// Zeitpunkt, seit dem die User-Lizenz aktiv ist (UserWebruntimeLicense.LicensedAt). Nur gesetzt
    /// wenn <see cref="IsLicensed"/> true ist, "yyyy-MM-dd HH:mm:ss UTC"-String analog zur Geraete-Liste —
    /// das Frontend formatiert ISO-Strings nicht ein zweites Mal.
    /// </summary>
    public string LicensedAt { get; set; }

    /// <summary>
    /// Letzter bekannter Aktivitaetszeitpunkt , aggregiert ueber alle
    /// WebRuntimeDevice-Records dieses Users — egal ob lizenziert oder nicht. null wenn der User noch
    /// nie eine Verbindung aufgebaut hat. Wert wird als UTC-ISO-String geschickt ("2026-05-12T10:34:56Z");
    /// Anzeige erfolgt im Frontend in lokaler Zeitzone.
    /// </summary>
    public string LastSeen { get; set; }
}

/// <summary>
/// Antwort fuer das User-Modus-Manage-Modal.
/// </summary>
public class WebRuntimeUsersResponse
{
    /// <summary>
    /// Initialised so the licence block is always present in the response.
    /// </summary>
    public WebRuntimeLicenseUsageResponse License { get; set; } = new();

    /// <summary>
    /// Starts empty so no users serialises as [].
    /// </summary>
    public List<WebRuntimeUserResponse> Users { get; set; } = [ ];
}
