/*
 * Builds unique strings from the 8-byte binary form of the current UTC time followed by a random
 * GUID's 16 bytes.
 */
using System;
using System.Linq;

namespace Obdenix.HUB.Common
{
    public class IdentifierHelper
    {
        public static string GenerateToken()
        {
            var now = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            var guid = Guid.NewGuid().ToByteArray();
            // 24 bytes encode to 32 Base64 characters, with no padding.
            var token = Convert.ToBase64String(now.Concat(guid).ToArray());
            return token;
        }

        public static string GenerateID()
        {
            var now = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            var guid = Guid.NewGuid().ToByteArray();
            var id = Convert.ToBase64String(now.Concat(guid).ToArray());
            // Hashing gives a fixed 28-character string.
            return CryptoHelper.Sha1Hash(id);
        }
    }
}
