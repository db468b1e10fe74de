/*
 * EF Core value converter that encrypts byte-array columns with CryptoHelper.DatabaseEncryptionKey
 * on write and decrypts them with the same key on read. Every column using it shares that one key.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Obdenix.HUB.Common;

namespace Obdenix.HUB.Data.Converters
{
    internal class ByteArrayEncryptionConverter : ValueConverter<byte[], byte[]>
    {
        public ByteArrayEncryptionConverter(ConverterMappingHints mappingHints = null)
            : base(
                value => Encrypt(value),
                cipher => Decrypt(cipher),
                mappingHints)
        {
        }

        private static byte[] Encrypt(byte[] value)
        {
            return CryptoHelper.EncryptBytes(CryptoHelper.DatabaseEncryptionKey, value);
        }

        private static byte[] Decrypt(byte[] encrypted)
        {
            if (CryptoHelper.TryDecryptBytes(CryptoHelper.DatabaseEncryptionKey, encrypted, out var decr))
            {
                return decr;
            }

            // Decryption failed, so the stored bytes are returned unchanged and values that were
            // never encrypted still load.
            return encrypted;
        }
    }
}
