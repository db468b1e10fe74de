/*
 * String converter whose write side matches StringEncryptionConverter and encrypts with
 * CryptoHelper.DatabaseEncryptionKey. On read, text that fails decryption is treated as
 * Base64-encoded UTF-8 and decoded.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Obdenix.HUB.Common;
using System.Text;

namespace Obdenix.HUB.Data.Converters
{
    internal class StringReplaceBase64EncryptionConverter : ValueConverter<string, string>
    {
        public StringReplaceBase64EncryptionConverter(ConverterMappingHints mappingHints = null)
            : base(
                value => Encrypt(value),
                cipher => Decrypt(cipher),
                mappingHints)
        {
        }

        private static string Encrypt(string value)
        {
            return CryptoHelper.EncryptString(CryptoHelper.DatabaseEncryptionKey, value.ToString());
        }

        private static string Decrypt(string encrypted)
        {
            if (CryptoHelper.TryDecryptString(CryptoHelper.DatabaseEncryptionKey, encrypted, out var decr))
            {
                return decr;
            }
            else
            {
                // Example: a stored "aGk=" that does not decrypt reads back as "hi". Text that is
                // neither ciphertext nor valid Base64 makes Convert.FromBase64String throw
                // FormatException, and the whole read fails.
                return Encoding.UTF8.GetString(Convert.FromBase64String(encrypted));
            }
        }
    }
}
