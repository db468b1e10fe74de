/*
 * Carries one box id, as a string, for a check on joining the hub.
 */
namespace Obdenix.HUB.BLL.DTO.Request.ExternalApi;

public class CheckJoinHubRequest
{
    public string BoxId { get; set; }
}
