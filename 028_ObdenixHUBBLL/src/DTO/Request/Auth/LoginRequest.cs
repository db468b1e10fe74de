/*
 * User name and password pair for a login call, with no validation attributes.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Auth
{
    public class LoginRequest
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
    }
}
