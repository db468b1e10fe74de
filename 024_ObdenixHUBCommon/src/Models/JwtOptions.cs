/*
 * Settable JWT settings: current and new secret key, issuer, audience, lifetimes for access, user
 * and box tokens, signing credentials, and the key and IV for encrypting box keys.
 */
using Microsoft.IdentityModel.Tokens;

namespace Obdenix.HUB.Common.Models
{
    public sealed class JwtOptions
    {
        public string JwtSecretKey { get; set; }
        public string NewJwtSecretKey { get; set; }
        public string Issuer { get; set; }
        public string Audience { get; set; }
        public int AccessTokenExpirationDays { get; set; }
        public int UserAccessTokenExpirationMinutes { get; set; }
        public int BoxAccessTokenExpirationMinutes { get; set; }
        public SigningCredentials SigningCredentials { get; set; }
        public string BoxKeysEncryptionKey { get; set; }
        public string BoxKeysEncryptionIv { get; set; }
    }
}
