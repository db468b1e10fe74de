/*
 * Credential update for box boxId, with lower-case property names and no base class.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box;

public class BoxUpdateCredentialsRequest
{
    public int boxId { get; set; }

    public string username { get; set; }

    public string password { get; set; }
}
