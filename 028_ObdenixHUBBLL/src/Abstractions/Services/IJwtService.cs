using Microsoft.IdentityModel.Tokens;

namespace Obdenix.HUB.BLL.Abstractions.Services;

/// <summary>
/// Contract for issuing and checking user tokens, box tokens and refresh tokens.
/// </summary>
public interface IJwtService
{
    int UserId { get; }
    bool IsJwtAuth { get; }

    /// <summary>
    /// The user id is nullable, so a refresh token can be tied to a box or a user group instead;
    /// oldRefreshTokenId links the new token to the one it replaces.
    /// </summary>
    Task<string> AddRefreshToken(
        DateTime expireDate, 
        int? userId, 
        int? boxId = null, 
        int? userGroupId = null,
        int? oldRefreshTokenId = null);
    
    /// <summary>
    /// Generates a Jwt token
    /// </summary>
    /// <param name="scopes"></param>
    /// <param name="validUntil">defines the expiration time from when the token becomes valid, default already defines a suitable expiration time</param>
    /// <param name="signingCredentials">custom credentials to sign the token (e.g. when modifying the secret), otherwise default key stored in appsettings is used</param>
    /// <returns></returns>
    (string token, DateTime validUntil) GenerateToken(string scopes, DateTime? validUntil = null, SigningCredentials? signingCredentials = null);
    
    (string token, DateTime validUntil) GenerateBoxToken(byte[] jwtPrivateKey, int userGroupId, int boxId);
 
    /// <summary>
    /// The group and box ids in the tuple are only meaningful when isValid is true.
    /// </summary>
    Task<(bool isValid, int userGroupId, int boxId)> ValidateBoxJwtToken(string token);
}
