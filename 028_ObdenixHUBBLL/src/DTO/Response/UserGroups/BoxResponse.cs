using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.UserGroups;

/// <summary>
/// Box row for the management view, with its login names.
/// </summary>
public class BoxResponse
{
    public int BoxID { get; set; }

    public string Name { get; set; }

    public bool IsHubAuthTrusted { get; set; }

    public List<string> Users { get; set; }

    /// <summary>
    /// users may be null or empty; in both cases the box's own Username becomes the only entry.
    /// </summary>
    public BoxResponse(Box dbModel, List<BoxUser> users)
    {
        BoxID = dbModel.BoxId;
        Name = dbModel.Name;
        IsHubAuthTrusted = dbModel.IsHubAuthTrusted;

        // falls die Box eine Liste von Benutzern hat, visualisieren wir das hier
        Users = users?.Select(p => p.Username).ToList();

        // wenn es gerade keine Benutzerinfos des aktuellen Endpoints gibt, die im Konnektor gespeichert sind, nehmen wir den User name der BoxTable Einträge
        if (!(Users?.Count() > 0))
        {
            // Always leaves exactly one entry in this fallback, even if dbModel.Username is null.
            Users = [ dbModel.Username ];
        }
    }
}
