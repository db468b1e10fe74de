/*
 * Lists the two modes, AdUsers and LocalUsers, for user authentication.
 */
namespace Obdenix.HUB.Setup.Models;

public enum UserAuthMode
{
    AdUsers,
    LocalUsers,
}
