using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// Project with its instances for the app control view; setters for the database-derived fields are
/// private so only the constructor fills them.
/// </summary>
public class WebRuntimeProjectResponse
{
    public int WebRuntimeProjectId { get; private set; }

    public string ApplicationId { get; private set; }

    public string DisplayName { get; private set; }

    public string ThumbnailBase64 { get; private set; }

    public string LastUpdatedByUserGroup { get; set; }

    public string LastUpdated { get; private set; }

    /// <summary>
    /// Letzter .pla-Quellpfad, von dem dieses Projekt importiert wurde. Wird für Reimport-Vorschläge
    /// und die Anzeige "Reimport aktualisieren" in der Caption verwendet.
    /// </summary>
    public string SourceFilePath { get; set; }

    /// <summary>
    /// Dateiname der Quelle ohne Pfad ("A.pla"). Wird bevorzugt für die UI-Anzeige genutzt,
    /// über Umgebungswechsel hinweg stabil.
    /// </summary>
    public string SourceFileName { get; set; }

    /// <summary>
    /// True wenn die Source-Datei nach dem letzten Import erkennbar nachtraeglich veraendert wurde.
    /// Frontend kann dann dezent markieren "Quell-Datei weicht ab".
    /// </summary>
    public bool SourceVersionOutdated { get; set; }

    /// <summary>
    /// Liste der registrierten Instanzen dieses Projekts (Live + Test). Das Frontend
    /// (App-Control-Modal) braucht alle Instanzen lokal, um den Modus-Toggle ohne neuen
    /// Server-Roundtrip anzuzeigen.
    /// </summary>
    public List<WebRuntimeInstanceResponse> Instances { get; set; } = new();

    public WebRuntimeProjectResponse(ObdenixLinkProject dbModel)
    {
        WebRuntimeProjectId = dbModel.ObdenixLinkProjectId;
        ApplicationId = dbModel.ApplicationId;
        DisplayName = dbModel.DisplayName;
        // A project never updated by a group has no LastUpdatedByUserGroup, so an empty string is
        // sent instead of null.
        LastUpdatedByUserGroup = dbModel.LastUpdatedByUserGroup?.Name ?? string.Empty;
        // Appends the zone suffix to the default string form of the timestamp, for example a value
        // of 12.05 10:34 becomes "12.05 10:34 UTC" in the server culture's format.
        LastUpdated = dbModel.LastUpdated + " UTC";

        // A null or empty thumbnail leaves ThumbnailBase64 null, so the front end can show a
        // placeholder instead of a broken data URL.
        byte[] binary = dbModel.Thumbnail;
        if (binary is { Length: > 0 })
        {
            // Prefixed as a PNG data URL so it can go straight into an img src.
            ThumbnailBase64 = "data:image/png;base64," + Convert.ToBase64String(dbModel.Thumbnail);
        }
    }
}
