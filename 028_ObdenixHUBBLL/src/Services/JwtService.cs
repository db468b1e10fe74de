/*
 * Issues and checks JSON Web Tokens and refresh tokens for users and boxes, and reads the caller's
 * identity from the current HTTP request. Box tokens are signed with a per-box RSA private key
 * that is stored encrypted. GenerateBoxToken decrypts that key to sign, and ValidateBoxJwtToken
 * looks up the same stored key by the token's BoxId claim to verify. General tokens are handed to
 * JwtHelper with the bound JwtOptions. Refresh tokens are random strings saved as RefreshToken
 * rows, and an old row can be removed in the same call so a token is rotated.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.Services
{
    public sealed class JwtService(
        IOptions<JwtOptions> jwtOptions,
        IObdenixHUBDatabase obdenixDatabase,
        IHttpContextAccessor httpContextAccessor)
        : IJwtService
    {
        private readonly JwtOptions _jwtOptions = jwtOptions.Value;
        private readonly IObdenixHUBDatabase _obdenixDatabase = obdenixDatabase;
        private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;

        public int UserId
        {
            get
            {
                // Yields 0 when there is no current HTTP context, no UserId claim, or a claim
                // value that is not an integer, so a 0 does not say which of these happened.
                if (!int.TryParse(_httpContextAccessor.HttpContext?.User.FindFirst("UserId")?.Value, out var userId))
                {
                    return 0;
                }

                return userId;
            }
        }

        /// <summary>
        /// True only when the first Authorization header value starts with "Bearer " including the
        /// space; a missing request context or header compares null to true and gives false.
        /// </summary>
        public bool IsJwtAuth => _httpContextAccessor.HttpContext?.Request.Headers.Authorization
            .FirstOrDefault()?.StartsWith("Bearer ") == true;

        public (string token, DateTime validUntil) GenerateToken(
            string scopes,
            DateTime? validUntil = null,
            SigningCredentials signingCredentials = null)
        {
            return JwtHelper.GenerateToken(scopes, _jwtOptions, validUntil, signingCredentials);
        }

        public (string token, DateTime validUntil) GenerateBoxToken(
            byte[] jwtPrivateKey,
            int userGroupId,
            int boxId)
        {
            // The stored private key is encrypted, so it is decrypted with the shared box key and
            // IV from CryptoHelper before its bytes can be imported as a PKCS#1 RSA private key.
            var key = Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionKey);
            var iv = Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionIv);
            var decryptedJwtPrivateKey = CryptoHelper.DecryptBytes(jwtPrivateKey, key, iv);

            using var rsaKey = RSA.Create();
            rsaKey.ImportRSAPrivateKey(decryptedJwtPrivateKey, out _);
            // The security key wraps exported parameters, private part included, rather than the
            // RSA instance, so it stays usable after rsaKey is disposed at the end of the method.
            var signingCredentials = new SigningCredentials(
                new RsaSecurityKey(rsaKey.ExportParameters(true)),
                SecurityAlgorithms.RsaSha256);

            // For userGroupId 5 and boxId 12 this gives "UserGroupId;5,BoxId;12"; the names match
            // the claim types ValidateBoxJwtToken reads back.
            var scopes = $"UserGroupId;{userGroupId},BoxId;{boxId}";
            var now = DateTime.UtcNow;

            // Expiry is UTC now plus BoxAccessTokenExpirationMinutes, e.g. 30 minutes from 10:00
            // gives 10:30 UTC.
            return GenerateToken(
                scopes,
                now.AddMinutes(_jwtOptions.BoxAccessTokenExpirationMinutes),
                signingCredentials);
        }

        /// <summary>
        /// Checks a box access token against the key of the box it names: the signature must come
        /// from that box's private key and the token must not have expired.
        /// </summary>
        public async Task<(bool isValid, int userGroupId, int boxId)> ValidateBoxJwtToken(string token)
        {
            try
            {
                var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                // ReadJwtToken only parses and does not check the signature; it runs first to
                // learn which box's key must verify the token. A malformed token throws
                // ArgumentException, which is caught below.
                var jwt = handler.ReadJwtToken(token);
                if (!int.TryParse(jwt.Claims.FirstOrDefault(c => c.Type == "BoxId")?.Value, out var boxId) ||
                    !int.TryParse(jwt.Claims.FirstOrDefault(c => c.Type == "UserGroupId")?.Value, out var userGroupId))
                {
                    return (false, 0, 0);
                }

                var box = await _obdenixDatabase.Boxes.FirstOrDefaultAsync(b => b.BoxId == boxId);
                // An unknown box, or a box with no stored key, leaves nothing to verify against.
                if (box?.JwtPrivateKey == null)
                {
                    return (false, 0, 0);
                }

                var key = CryptoHelper.DecryptBytes(box.JwtPrivateKey, Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionKey), Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionIv));
                using var rsaKey = RSA.Create();
                rsaKey.ImportRSAPrivateKey(key, out _);
                // Only the public half of the box key, from ExportParameters(false), checks the
                // signature. Issuer and audience are ignored, and expiry is enforced with the
                // handler's default clock skew. A failed check throws, so reaching the return
                // means the token passed.
                handler.ValidateToken(token, new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ValidateLifetime = true,
                    IssuerSigningKey = new RsaSecurityKey(rsaKey.ExportParameters(false))
                }, out _);
                return (true, userGroupId, boxId);
            }
            catch (Exception ex) when (ex is SecurityTokenException or ArgumentException)
            {
                // Only token and argument errors become an invalid result; decryption, key import
                // or database errors still propagate to the caller.
                return (false, 0, 0);
            }
        }

        public async Task<string> AddRefreshToken(
            DateTime expireDate,
            int? userId,
            int? boxId = null,
            int? userGroupId = null,
            int? oldRefreshTokenId = null)
        {
            // The new row is built before the old one is removed, and only its token string is
            // returned, the same value the stored row holds.
            var refreshToken = GetRefreshToken(expireDate, userId, boxId, userGroupId);

            if (oldRefreshTokenId != null)
            {
                // Passing the id of the token being exchanged removes that row, so each exchange
                // rotates the refresh token.
                await _obdenixDatabase.RefreshTokenRepository.RemoveRangeAsync(t => t.Id == oldRefreshTokenId);
            }

            await _obdenixDatabase.RefreshTokenRepository.AddAsync(refreshToken);
            await _obdenixDatabase.SaveChangesAsync();

            return refreshToken.Token;
        }

        private static string GenerateRefreshToken()
        {
            // 64 random bytes give an 88-character Base64 string ending in "=="; only '/' is
            // replaced with '_', while '+' and '=' stay as they are.
            var randomNumber = new byte[64];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomNumber);
            }

            return Convert.ToBase64String(randomNumber).Replace("/", "_");
        }

        private RefreshToken GetRefreshToken(
            DateTime expireDate,
            int? userId,
            int? boxId = null,
            int? userGroupId = null)
        {
            var refreshTokenValue = GenerateRefreshToken();
            // Built but not saved here; AddRefreshToken adds it to the repository and persists it.
            var refreshToken = new RefreshToken
            {
                Token = refreshTokenValue,
                ExpiryDate = expireDate,
                UserId = userId,
                BoxId = boxId,
                UserGroupId = userGroupId
            };

            return refreshToken;
        }
    }
}
