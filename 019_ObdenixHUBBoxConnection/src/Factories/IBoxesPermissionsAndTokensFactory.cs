/*
 * Contract for obtaining a box access token together with the caller's permissions on that box.
 */
namespace Obdenix.HUB.BoxConnection.Factories;

public interface IBoxesPermissionsAndTokensFactory
{
    Task<(string token, object boxPermissions)> GetAccessTokenWithPermissionsAsync(byte[] privateKey, int boxId, int? userGroupId = null, bool fullBoxAccess = false);
}
