/*
 * Copies the ID, application ID and display name from an ObdenixLinkProject.
 */
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// Schlanke Projekt-Info für die UserGroup-Liste, ohne Instanz-URLs.
/// </summary>
public class WebRuntimeProjectSummaryResponse
{
    /// <summary>
    /// The private setters mean these values can only be set by the constructor.
    /// </summary>
    public int WebRuntimeProjectId { get; private set; }

    public string ApplicationId { get; private set; }

    public string DisplayName { get; private set; }

    public WebRuntimeProjectSummaryResponse(ObdenixLinkProject dbModel)
    {
        WebRuntimeProjectId = dbModel.ObdenixLinkProjectId;
        ApplicationId = dbModel.ApplicationId;
        DisplayName = dbModel.DisplayName;
    }
}
