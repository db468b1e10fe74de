namespace ERPConnect
{
    using System;
    using System.Text;
    using Wellano.Common;

    /// <summary>
    /// Takes over the encrypting/decrypting of passwords.
    /// </summary>
    public static class Obfuscation
    {
        private static readonly Encoding defaultEncoding = Wellano.Common.Encoding.Utf16LeNoBom.Instance;
        private static readonly byte[] defaultKey = new byte[32];
        private static readonly byte[] defaultIV = new byte[16];

        /// <summary>
        /// Obfuscates the specified data.
        /// </summary>
        /// <param name="data">The binary data to obfuscate.</param>
        /// <param name="key">A 32 byte encryption key.</param>
        /// <param name="iv">A 16 byte initialization vector.</param>
        /// <returns>The obfuscated data.</returns>
        /// <exception cref="ArgumentNullException">data</exception>
        /// <exception cref="ArgumentNullException">key</exception>
        /// <exception cref="ArgumentNullException">iv</exception>
        public static byte[] Obfuscate(byte[] data, byte[] key, byte[] iv)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }

            // Uses the provider's default mode and PKCS7 padding, so the output is a whole number
            // of 16-byte blocks and at least one block, even for empty data. The key length is not
            // checked here; the provider accepts any valid AES key size.
            using (System.Security.Cryptography.SymmetricAlgorithm provider =
                new System.Security.Cryptography.AesCryptoServiceProvider())
            {
                using (System.Security.Cryptography.ICryptoTransform encryptor = provider.CreateEncryptor(key, iv))
                {
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Obfuscates the specified text using Base64.
        /// </summary>
        /// <param name="cleartext">The cleartext.</param>
        /// <param name="encoding">The encoding.</param>
        /// <param name="key">A 32 byte encryption key.</param>
        /// <param name="iv">A 16 byte initialization vector.</param>
        /// <returns>A Base64 string with the obfuscated data.</returns>
        /// <exception cref="ArgumentNullException">cleartext</exception>
        /// <exception cref="ArgumentNullException">encoding</exception>
        public static string Obfuscate(string cleartext, System.Text.Encoding encoding, byte[] key, byte[] iv)
        {
            if (cleartext == null)
            {
                throw new ArgumentNullException("cleartext");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            return Convert.ToBase64String(Obfuscate(encoding.GetBytes(cleartext), key, iv));
        }

        /// <summary>
        /// Obfuscates the specified text.
        /// </summary>
        /// <param name="cleartext">The cleartext.</param>
        /// <returns>A Base64 string with the obfuscated data.</returns>
        /// <remarks>
        /// ERPConnect has full unicode plaintext support.
        /// </remarks>
        public static string Obfuscate(string cleartext)
        {
            return Obfuscate(cleartext, defaultEncoding, defaultKey, defaultIV);
        }

        /// <summary>
        /// Obfuscates according to the most recent version.
        /// </summary>
        /// <param name="cleartext">The cleartext.</param>
        /// <returns>Obfuscated version of the specified text.</returns>
        [System.Obsolete("Only for backward compatibilty, please use Obfuscate(string cleartext) instead")]
        public static string ObfuscateMore(string cleartext)
        {
            var result = Obfuscate(cleartext, Wellano.Common.Encoding.Utf8NoPreamble.Instance, defaultKey, defaultIV);
            // Base64 padding can only sit in the last two characters, so only those have '='
            // turned into '!'. The cipher output is at least 16 bytes, so result has at least 24
            // characters and the prefixed text at least 27.
            var end = result.Length - 2;
            return "###" + result.Substring(0, end) + result.Substring(end, 2).Replace('=', '!');
        }

        /// <summary>
        /// Deobfuscates the specified data.
        /// </summary>
        /// <param name="obfuscatedData">The data to deobfuscate.</param>
        /// <param name="key">The 32 byte encryption key used for a previous call to <see cref="Obfuscate(byte[],byte[],byte[])"/>.</param>
        /// <param name="iv">The 16 byte initialization vector used for a previous call to <see cref="Obfuscate(byte[],byte[],byte[])"/>.</param>
        /// <returns>The deobfuscated data.</returns>
        /// <exception cref="ArgumentNullException">obfuscatedData</exception>
        /// <exception cref="ArgumentNullException">key</exception>
        /// <exception cref="ArgumentNullException">iv</exception>
        public static byte[] Deobfuscate(byte[] obfuscatedData, byte[] key, byte[] iv)
        {
            if (obfuscatedData == null)
            {
                throw new ArgumentNullException("obfuscatedData");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (iv == null)
            {
                throw new ArgumentNullException("iv");
            }

            // A wrong key or IV, or damaged data, usually fails padding removal and throws
            // CryptographicException.
            using (System.Security.Cryptography.SymmetricAlgorithm provider =
                new System.Security.Cryptography.AesCryptoServiceProvider())
            {
                using (System.Security.Cryptography.ICryptoTransform encryptor = provider.CreateDecryptor(key, iv))
                {
                    return encryptor.TransformFinalBlock(obfuscatedData, 0, obfuscatedData.Length);
                }
            }
        }

        /// <summary>
        /// Deobfuscates the specified text.
        /// </summary>
        /// <param name="obfuscatedText">The obfuscated and Base64-encoded text to deobfuscate.</param>
        /// <param name="encoding">The encoding of the plaintext.</param>
        /// <param name="key">The 32 byte encryption key used for a previous call to <see cref="Obfuscate(byte[], byte[], byte[])" />.</param>
        /// <param name="iv">The 16 byte initialization vector used for a previous call to <see cref="Obfuscate(byte[], byte[], byte[])" />.</param>
        /// <returns>The deobfuscated text.</returns>
        /// <exception cref="ArgumentNullException">obfuscatedText</exception>
        /// <exception cref="ArgumentNullException">encoding</exception>
        public static string Deobfuscate(string obfuscatedText, System.Text.Encoding encoding, byte[] key, byte[] iv)
        {
            if (obfuscatedText == null)
            {
                throw new ArgumentNullException("obfuscatedText");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // Invalid Base64 throws FormatException before any decryption.
            var deobfuscatedData = Deobfuscate(Convert.FromBase64String(obfuscatedText), key, iv);
            return encoding.GetString(deobfuscatedData);
        }

        /// <summary>
        /// Deobfuscates the specified obfuscated text.
        /// </summary>
        /// <param name="obfuscatedText">The obfuscated text.</param>
        /// <returns>Deobfuscated plaintext.</returns>
        public static string Deobfuscate(string obfuscatedText)
        {
            return Deobfuscate(obfuscatedText, defaultEncoding, defaultKey, defaultIV);
        }

        /// <summary>
        /// Deobfuscates according to the most recent version.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>De-obfuscated version of the specified text.</returns>
        [System.Obsolete("Only for backward compatibilty, please use Deobfuscate(string obfuscatedText) instead")]
        public static string DeobfuscateMore(string text)
        {
            // Null and empty input pass through unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var length = text.Length;

            if (length < 27 || !text.StartsWith("###", StringComparison.Ordinal))
            {
                return text;
            }

            // Drops the three-character prefix, keeps the body, and restores '=' in the last two
            // characters before decoding as UTF-8.
            return Deobfuscate(text.Substring(3, length - 5) + text.Substring(length - 2, 2).Replace('!', '='), Wellano.Common.Encoding.Utf8NoPreamble.Instance, defaultKey, defaultIV);
        }
    }
}
