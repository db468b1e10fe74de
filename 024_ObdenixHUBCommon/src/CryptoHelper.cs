/*
 * Provides AES encryption for strings and byte arrays, SHA-1 and SHA-512 hashing, and RSA key
 * generation, signing and verification, as static methods that hold no state apart from three key
 * strings. The string-key methods use the key's UTF-8 bytes and a fixed 16-byte IV, so output from
 * EncryptString or EncryptBytes can be reversed by DecryptString or DecryptBytes given only the
 * same key. The Try variants wrap the decrypt methods and hand back the input when decryption
 * cannot run or fails. The byte-key overloads take a raw key and IV and share PerformCryptography.
 * Keys from GenerateRsaKeys are PKCS#1 blobs that SignData and VerifyData import directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Obdenix.HUB.Common
{
    public static class CryptoHelper
    {
        /// <summary>
        /// Set at type initialisation and readable only through DatabaseEncryptionKey, since no
        /// setter exists.
        /// </summary>
        private static string _databaseEncryptionKey = "DATABASE_ENCRYPTION_KEY_";

        public static string DatabaseEncryptionKey { get { return _databaseEncryptionKey; } }

        private static string _boxKeysEncryptionKey;
        /// <summary>
        /// Write-once: the first non-null assignment sticks and every later assignment is silently
        /// ignored; assigning null throws ArgumentNullException only while the key is still unset.
        /// </summary>
        public static string BoxKeysEncryptionKey 
        {
            get { return _boxKeysEncryptionKey; } 
            set 
            {
                if (_boxKeysEncryptionKey == null)
                {
                    _boxKeysEncryptionKey = value ?? throw new ArgumentNullException(nameof(BoxKeysEncryptionKey));
                }
            }
        }

        private static string _boxKeysEncryptionIv;
        /// <summary>
        /// Same write-once rule as BoxKeysEncryptionKey: after the first non-null value, later
        /// sets, null or not, are ignored.
        /// </summary>
        public static string BoxKeysEncryptionIv
        {
            get { return _boxKeysEncryptionIv; }
            set
            {
                if (_boxKeysEncryptionIv == null)
                {
                    _boxKeysEncryptionIv = value ?? throw new ArgumentNullException(nameof(BoxKeysEncryptionIv));
                }
            }
        }

        /// <summary>
        /// Decodes Base64 to a UTF-8 string, or returns the input unchanged when it is not valid
        /// Base64, null included. Plain text that happens to be valid Base64, such as "test", is
        /// decoded anyway, so the caller cannot tell which branch ran.
        /// </summary>
        public static string GetTextFromBase64(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch
            {
                return text;
            }

        }
        /// <summary>
        /// SHA-1 yields 20 bytes, so the Base64 result is always 28 characters ending in one '='.
        /// </summary>
        public static string Sha1Hash(string text)
        {
            using var sha1Hash = SHA1.Create();
            byte[] sourceBytes = Encoding.UTF8.GetBytes(text);
            byte[] hashBytes = sha1Hash.ComputeHash(sourceBytes);
            return Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// SHA-512 yields 64 bytes, giving an 88-character Base64 string.
        /// </summary>
        public static string Sha512Hash(string text)
        {
            using var sha512Hash = SHA512.Create();
            byte[] sourceBytes = Encoding.UTF8.GetBytes(text);
            byte[] hashBytes = sha512Hash.ComputeHash(sourceBytes);
            return Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// The key's UTF-8 byte count must be 16, 24 or 32, or setting Aes.Key throws; an ASCII key
        /// of 32 characters selects AES-256. Default CBC mode with PKCS7 padding rounds the output
        /// up to the next 16 bytes, so 5 bytes of text become 16 bytes and 24 Base64 characters,
        /// while exactly 16 bytes become 32.
        /// </summary>
        public static string EncryptString(string key, string plainText)
        {
            // Fixed IV that DecryptString recreates identically; changing one side alone makes
            // stored ciphertexts undecryptable.
            byte[] iv = new byte[16];

            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = iv;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                    // Disposing the writer closes the CryptoStream, which writes the final padded
                    // block; ToArray must come after this block or the output is incomplete.
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }
                    encrypted = memoryStream.ToArray();
                }
            }

            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Byte counterpart of EncryptString with the same key rules and IV, passing null through
        /// as null.
        /// </summary>
        public static byte[] EncryptBytes(string key, byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            byte[] iv = new byte[16];

            using Aes aesAlg = Aes.Create();
            aesAlg.Key = Encoding.UTF8.GetBytes(key);
            aesAlg.IV = iv;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using MemoryStream memoryStream = new();
            using (CryptoStream cryptoStream = new(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                cryptoStream.Write(data, 0, data.Length);
                // Writes the padded final block so the buffer is complete when ToArray reads it
                // after the using block.
                cryptoStream.FlushFinalBlock();
            }
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reverses EncryptString: the text is read back with StreamReader, whose default UTF-8
        /// matches StreamWriter's default. Invalid Base64 throws FormatException, and a key of the
        /// wrong length throws when assigned.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(key);
                aesAlg.IV = iv;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using MemoryStream memoryStream = new MemoryStream(buffer);
                using CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
                using StreamReader streamReader = new StreamReader(cryptoStream);
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Reverses EncryptBytes with the same key and IV; null passes through as null. The output
        /// goes into a second MemoryStream because the plain length is only known once the padding
        /// is stripped.
        /// </summary>
        public static byte[] DecryptBytes(string key, byte[] encryptedData)
        {
            if (encryptedData == null)
            {
                return null;
            }
            byte[] iv = new byte[16];

            using Aes aesAlg = Aes.Create();
            aesAlg.Key = Encoding.UTF8.GetBytes(key);
            aesAlg.IV = iv;

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using MemoryStream memoryStream = new(encryptedData);
            using CryptoStream cryptoStream = new(memoryStream, decryptor, CryptoStreamMode.Read);
            using MemoryStream decryptedStream = new();
            cryptoStream.CopyTo(decryptedStream);
            return decryptedStream.ToArray();
        }

        /// <summary>
        /// Never throws: on a null or empty key or ciphertext, or any exception from DecryptString,
        /// it returns false and sets decrypted to the untouched input, so decrypted always holds
        /// either plaintext or the original text.
        /// </summary>
        public static bool TryDecryptString(string key, string cipherText, out string decrypted)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(cipherText))
                {
                    decrypted = cipherText;
                    return false;
                }

                decrypted = DecryptString(key, cipherText);
                return true;
            }
            catch
            {
                decrypted = cipherText;
                return false;
            }
        }

        /// <summary>
        /// Same contract as TryDecryptString for byte arrays, with null data handed back as null
        /// together with false.
        /// </summary>
        public static bool TryDecryptBytes(string key, byte[] encryptedData, out byte[] decrypted)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || encryptedData == null)
                {
                    decrypted = encryptedData;
                    return false;
                }

                decrypted = DecryptBytes(key, encryptedData);
                return true;
            }
            catch 
            { 
                decrypted = encryptedData; 
                return false; 
            }
        }

        /// <summary>
        /// Raw-key overload: key must be 16, 24 or 32 bytes and iv 16 bytes, and data must not be
        /// null, since unlike EncryptBytes(string, byte[]) there is no null check.
        /// </summary>
        public static byte[] EncryptBytes(byte[] data, byte[] key, byte[] iv)
        {
            using Aes aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;
            using ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            return PerformCryptography(data, encryptor);
        }

        /// <summary>
        /// Inverse of EncryptBytes(byte[], byte[], byte[]); the same key and iv must be supplied.
        /// </summary>
        public static byte[] DecryptBytes(byte[] encryptedData, byte[] key, byte[] iv)
        {
            using Aes aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;
            using ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            return PerformCryptography(encryptedData, decryptor);
        }

        /// <summary>
        /// Creates a 2048-bit key pair and exports both halves as PKCS#1 DER blobs, the formats
        /// SignData and VerifyData import.
        /// </summary>
        public static (byte[] private_key, byte[] public_key) GenerateRsaKeys()
        {
            using (var rsa = RSA.Create(2048))
            {
                var privateKey = rsa.ExportRSAPrivateKey();
                var publicKey = rsa.ExportRSAPublicKey();
                return (privateKey, publicKey);
            }
        }

        /// <summary>
        /// Runs data through the transform in write mode; FlushFinalBlock adds or strips padding
        /// before ToArray, while both streams stay open until the method returns.
        /// </summary>
        private static byte[] PerformCryptography(byte[] data, ICryptoTransform cryptoTransform)
        {
            using var ms = new MemoryStream();
            using var cryptoStream = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.FlushFinalBlock();

            return ms.ToArray();
        }

        /// <summary>
        /// Signs the UTF-8 bytes of data with SHA-256 and PKCS#1 v1.5 padding; a 2048-bit key gives
        /// a 256-byte signature, returned as 344 Base64 characters.
        /// </summary>
        public static string SignData(byte[] privateKey, string data)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportRSAPrivateKey(privateKey, out _);
                var dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
                var signedDataAsBytes = rsa.SignData(dataBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return Convert.ToBase64String(signedDataAsBytes);
            }
        }

        /// <summary>
        /// Checks a SignData signature with the matching public key, hash and padding; changed data
        /// returns false, while a signedData that is not Base64 throws FormatException.
        /// </summary>
        public static bool VerifyData(byte[] publicKey, string data, string signedData)
        {
            var dataAsBytes = System.Text.Encoding.UTF8.GetBytes(data);
            var signedDataAsBytes = Convert.FromBase64String(signedData);

            using (var rsa = RSA.Create())
            {
                rsa.ImportRSAPublicKey(publicKey, out _);
                return rsa.VerifyData(dataAsBytes, signedDataAsBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            }
        }
    }
}
