/*
 * Reasons a web runtime user login can fail, with None as the zero default.
 */
namespace Obdenix.HUB.BLL.Abstractions.Services
{
    public enum WebRuntimeUserLoginError
    {
        None = 0,
        MissingCredentials = 1,
        InvalidCredentials = 2,
        NotLicensed = 3,
        Unavailable = 4,
    }
}
