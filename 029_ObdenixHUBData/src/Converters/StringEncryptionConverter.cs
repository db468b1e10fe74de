/*
 * EF Core value converter for string columns that encrypts each write with
 * CryptoHelper.DatabaseEncryptionKey and decrypts each read with the same key. It keeps the stored
 * text when decryption does not succeed.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Obdenix.HUB.Common;

namespace Obdenix.HUB.Data.Converters
{
    internal class StringEncryptionConverter : ValueConverter<string, string>
    {
        public StringEncryptionConverter(ConverterMappingHints mappingHints = null)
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

            // TryDecryptString failed, so the stored text is returned as it is instead of failing
            // the read.
            return encrypted;
        }
    }
}
