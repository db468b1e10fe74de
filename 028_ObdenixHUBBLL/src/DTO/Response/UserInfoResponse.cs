/*
 * Returns only a username to the client.
 */
namespace Obdenix.HUB.BLL.DTO.Response
{
    public class UserInfoResponse
    {
        public string Username { get; set; }
    }
}
