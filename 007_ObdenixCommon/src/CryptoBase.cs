/*
 * Encrypts strings with AES (CBC mode, PKCS7 padding) into Base64 text, and decrypts them back.
 * Each 16-byte key is derived from a passphrase with 5000 iterations. One key comes from a
 * built-in passphrase; the other comes from UserDefinedKey when that is set. Encryption prefers
 * the user key, and decryption tries the user key first and then falls back to the built-in key.
 */
using System.IO;
using PCLCrypto;

namespace Obdenix.Common
{
	public class CryptoBase
	{
		public static ISymmetricKeyAlgorithmProvider SymmetricKeyAlgorithmProvider { get; } = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);

		public static string UserDefinedKey { get; set; }

		/// <summary>
		/// Static initializers run in source order, so this must stay below
		/// SymmetricKeyAlgorithmProvider, which it calls; it is built once, on first use of the
		/// class.
		/// </summary>
		internal static ICryptographicKey CryptographicKey { get; } = SymmetricKeyAlgorithmProvider.CreateSymmetricKey(GetKey());

		/// <summary>
		/// Derives a fresh key on every read, and returns null when no user passphrase is set so
		/// callers fall back to CryptographicKey.
		/// </summary>
		internal static ICryptographicKey CryptographicUserDefinedKey
		{
			get
			{
				string userDefinedKey = UserDefinedKey;
				if (string.IsNullOrEmpty(userDefinedKey))
				{
					return null;
				}
				byte[] salt = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
				byte[] bytes = NetFxCrypto.DeriveBytes.GetBytes(userDefinedKey, salt, 5000, 16);
				return SymmetricKeyAlgorithmProvider.CreateSymmetricKey(bytes);
			}
		}

		private static byte[] GetKey()
		{
			byte[] salt = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
			return NetFxCrypto.DeriveBytes.GetBytes("ENCRYPTION_PASSPHRASE_PLACEHOLDER", salt, 5000, 16);
		}

		public static string EncryptText(string text)
		{
			ICryptographicKey cryptographicKey = CryptographicUserDefinedKey ?? CryptographicKey;
			if (cryptographicKey == null)
			{
				throw new System.InvalidOperationException("No valid encryption key available.");
			}
			ICryptoTransform transform = WinRTCrypto.CryptographicEngine.CreateEncryptor(cryptographicKey);
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (CryptoStream stream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
				{
					using (StreamWriter streamWriter = new StreamWriter(stream))
					{
						streamWriter.Write(text ?? string.Empty);
					}
				}
				// ToArray runs only after the writer and CryptoStream are disposed, because
				// closing them flushes the text and writes the final padded block; a null text is
				// encrypted as an empty string.
				return System.Convert.ToBase64String(memoryStream.ToArray());
			}
		}

		public static string DecryptText(string text)
		{
			try
			{
				// Any failure here, such as a wrong key or non-Base64 input, is swallowed so the
				// built-in key is tried next.
				if (CryptographicUserDefinedKey != null && CryptographicUserDefinedKey.KeySize > 0)
				{
					ICryptoTransform transform = WinRTCrypto.CryptographicEngine.CreateDecryptor(CryptographicUserDefinedKey);
					using (MemoryStream stream = new MemoryStream(System.Convert.FromBase64String(text ?? string.Empty)))
					{
						using (CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Read))
						{
							using (StreamReader streamReader = new StreamReader(stream2))
							{
								return streamReader.ReadToEnd();
							}
						}
					}
				}
			}
			catch
			{
			}
			try
			{
				ICryptoTransform transform2 = WinRTCrypto.CryptographicEngine.CreateDecryptor(CryptographicKey);
				using (MemoryStream stream3 = new MemoryStream(System.Convert.FromBase64String(text ?? string.Empty)))
				{
					using (CryptoStream stream4 = new CryptoStream(stream3, transform2, CryptoStreamMode.Read))
					{
						using (StreamReader streamReader2 = new StreamReader(stream4))
						{
							return streamReader2.ReadToEnd();
						}
					}
				}
			}
			catch
			{
				// Returns null when neither key can decrypt the text.
				return null;
			}
		}
	}
}
