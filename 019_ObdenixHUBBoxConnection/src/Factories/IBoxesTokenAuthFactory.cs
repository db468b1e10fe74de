/*
 * Contract for caching box user tokens by address, user name and password, with separate read,
 * store and invalidate operations.
 */
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BoxConnection.Factories;

public interface IBoxesTokenAuthFactory
{
    string? GetAccessToken(string userName, string password, string address);
    void UpdateAccessToken(string userName, string password, string address, BoxUserTokenResponse boxUserToken);
    void InvalidateAccessToken(string userName, string password, string address);
}
