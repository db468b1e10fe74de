/*
 * Encrypts text with a key derived from a password, builds and checks salted PBKDF2 password
 * hashes, and offers SHA hashes, Base64 helpers and per-user DPAPI protection.
 * EncryptAndSignTextToFile writes 16 salt bytes and a 20-byte hash, then the ciphertext.
 * DecryptAndValidateFromFile checks that header against the given key before it decrypts the rest.
 * The byte key is passed on as one Base64 string that serves both as the hashed secret and as the
 * EncryptText password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PCLCrypto;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Buffer = System.Buffer;

namespace Obdenix.Runtime
{
	public class CryptoHelper: CryptoBase
	{
		public static string? EncryptText(string text, string password)
		{
			PCLCrypto.ICryptoTransform encryptor = WinRTCrypto.CryptographicEngine.CreateEncryptor(SymmetricKeyAlgorithmProvider.CreateSymmetricKey(GetKey(password)));

			byte[]? encryptedBytes = null;
			using (MemoryStream msEncrypt = new MemoryStream())
			{
				using (PCLCrypto.CryptoStream csEncrypt = new PCLCrypto.CryptoStream(msEncrypt, encryptor, PCLCrypto.CryptoStreamMode.Write))
				{
					using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
					{
						swEncrypt.Write(text ?? string.Empty);
					}
				}

				// Taken after the crypto stream is closed, because closing writes its final block
				// into msEncrypt.
				encryptedBytes = msEncrypt.ToArray();
			}

			return Convert.ToBase64String(encryptedBytes);
		}

		/// <summary>
		/// Any exception, from bad Base64 to a failing final block, yields null instead of
		/// propagating.
		/// </summary>
		public static string? DecryptText(string text, string password)
		{
			try
			{
				PCLCrypto.ICryptoTransform decryptor = WinRTCrypto.CryptographicEngine.CreateDecryptor(SymmetricKeyAlgorithmProvider.CreateSymmetricKey(GetKey(password)));

				using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(text ?? string.Empty)))
				{
					using (PCLCrypto.CryptoStream csDecrypt = new PCLCrypto.CryptoStream(msDecrypt, decryptor, PCLCrypto.CryptoStreamMode.Read))
					{
						using (StreamReader srDecrypt = new StreamReader(csDecrypt))
						{
							return srDecrypt.ReadToEnd();
						}
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// DeriveCryptographicKeyFromPassword is deterministic, so the string overload of
		/// DecryptAndValidateFromFile rebuilds the same key bytes from the same password.
		/// </summary>
		public static void EncryptAndSignTextToFile(string text, string path, string password = "")
		{
			EncryptAndSignTextToFile(text, path, DeriveCryptographicKeyFromPassword(password));
		}

		public static void EncryptAndSignTextToFile(string text, string path, byte[] password)
		{
			if (string.IsNullOrEmpty(text))
			{
				throw new ArgumentNullException(nameof(text));
			}
			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			var encrypted = EncryptText(text, Convert.ToBase64String(password));

			// A new salt for each file, so writing the same text with the same key twice gives
			// different headers.
			byte[] randomSaltUsedForPasswordHashGeneration = new byte[16];
			using (var rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(randomSaltUsedForPasswordHashGeneration);
			}

			var generatedPasswordHashInlcudingSalt = CreateSaltedPasswordHash(Convert.ToBase64String(password), randomSaltUsedForPasswordHashGeneration);

			//Saving
			var encryptedDataBytes = Convert.FromBase64String(encrypted);
			var binaryDataToSave = new byte[generatedPasswordHashInlcudingSalt.Length + encryptedDataBytes.Length];
			Array.Copy(generatedPasswordHashInlcudingSalt, binaryDataToSave, (16 + 20));
			Array.Copy(encryptedDataBytes, 0, binaryDataToSave, (16 + 20), encryptedDataBytes.Length);

			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var fs = File.Open(path, FileMode.Create))
			{
				fs.Write(binaryDataToSave, 0, binaryDataToSave.Length);
			}
		}

		public static bool DecryptAndValidateFromFile(string path, string password, out string decrypted)
		{
			return DecryptAndValidateFromFile(path, DeriveCryptographicKeyFromPassword(password), out decrypted);
		}

		/// <summary>
		/// Returns false, with decrypted left empty, when the file is 36 bytes or shorter, fails
		/// the hash check or fails to decrypt; a null key or an empty path throws instead.
		/// </summary>
		public static bool DecryptAndValidateFromFile(string path, byte[] password, out string decrypted)
		{
			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			decrypted = string.Empty;

			//Load
			var passwordDataBytes = new byte[new FileInfo(path).Length];
			try
			{
				using (var fs = File.OpenRead(path))
				{
					fs.Read(passwordDataBytes, 0, passwordDataBytes.Length);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				return false;
			}

			bool valid = false;
			string encrpyted = string.Empty;

			//Split Hash+Salt
			if (passwordDataBytes.Length > (16 + 20))
			{
				var passwordHashInlcudingSalt = new byte[(16 + 20)];
				var encryptedDataBytes = new byte[passwordDataBytes.Length - (16 + 20)];

				//Get both parts
				Array.Copy(passwordDataBytes, passwordHashInlcudingSalt, passwordHashInlcudingSalt.Length);
				Array.Copy(passwordDataBytes, passwordHashInlcudingSalt.Length, encryptedDataBytes, 0, encryptedDataBytes.Length);

				//Validation
				if (ValidateBase64SaltedPassword(Convert.ToBase64String(password), Convert.ToBase64String(passwordHashInlcudingSalt)))
				{
					//Validation success -> can decrypt
					encrpyted = Convert.ToBase64String(encryptedDataBytes);
					valid = true;
				}
			}

			if (valid)
			{
				var decryptedText = DecryptText(encrpyted, Convert.ToBase64String(password));
				if (decryptedText == null)
				{
					return false;
				}
				decrypted = decryptedText;
				return true;
			}

			return false;
		}

		/// <summary>
		/// For non-empty text this returns what the one-argument DecryptText gives, null included.
		/// Null or empty text, or an exception, returns the input unchanged.
		/// </summary>
		public static string? MayDecryptText(string? text)
		{
			try
			{
				if (!string.IsNullOrEmpty(text))
				{
					return DecryptText(text);
				}
			}
			catch
			{
			}

			return text;
		}

		/// <summary>
		/// Unlike MayDecryptText, every failure, a null result included, gives null and false.
		/// </summary>
		public static bool TryDecryptText(string? text, out string? decryptedText)
		{
			try
			{
				if (!string.IsNullOrEmpty(text))
				{
					decryptedText = DecryptText(text);
					return decryptedText != null;
				}
			}
			catch
			{
			}

			decryptedText = null;
			return false;
		}

		/// <summary>
		/// Base64 of the 64-byte digest of the UTF-8 bytes, always 88 characters; Sha1Hash below
		/// gives 20 bytes, or 28 characters.
		/// </summary>
		public static string SHA512Hash(string text)
		{
			using (var hashAlg = SHA512.Create())
			{
				var allBytes = Encoding.UTF8.GetBytes(text);
				var resultBytes = hashAlg.ComputeHash(allBytes);

				return Convert.ToBase64String(resultBytes);
			}
		}

		public static string Sha1Hash(string text)
		{
			using (var hashAlg = SHA1.Create())
			{
				var allBytes = Encoding.UTF8.GetBytes(text);
				var resultBytes = hashAlg.ComputeHash(allBytes);

				return Convert.ToBase64String(resultBytes);
			}
		}

		public static string CreateBase64SaltedPasswordHash(string secret)
		{
			byte[] randomSaltUsedForPasswordHashGeneration = new byte[16];
			using (var rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(randomSaltUsedForPasswordHashGeneration);
			}

			return Convert.ToBase64String(CreateSaltedPasswordHash(secret, randomSaltUsedForPasswordHashGeneration));
		}

		/// <summary>
		/// PBKDF2 through Rfc2898DeriveBytes, whose constructor here uses HMAC-SHA1; the result
		/// holds the salt in bytes 0 to 15 and the hash in bytes 16 to 35. Only 16 salt bytes are
		/// copied, so a shorter salt throws, and a longer one is cut in the output although all of
		/// it entered the hash.
		/// </summary>
		private static byte[] CreateSaltedPasswordHash(string secret, byte[] salt)
		{
			//Phase 1: Hash the password
			int numberOfIterationsForPasswordHashing = 100000;
			byte[] generatedPasswordHash = new byte[20];
			using (Rfc2898DeriveBytes generator = new Rfc2898DeriveBytes(secret, salt, numberOfIterationsForPasswordHashing))
			{
				generatedPasswordHash = generator.GetBytes(generatedPasswordHash.Length);
			}

			//Phase 2: Concat salt and hash into one
			var hashAndSaltCombined = new byte[16 + 20];
			Array.Copy(salt, hashAndSaltCombined, 16);
			Array.Copy(generatedPasswordHash, 0, hashAndSaltCombined, 16, 20);

			return hashAndSaltCombined;
		}

		/// <summary>
		/// Rehashes the secret with the stored salt and compares all 36 bytes, so a stored value of
		/// any other length never matches, and one under 16 bytes throws.
		/// </summary>
		public static bool ValidateBase64SaltedPassword(string secret, string validationHash)
		{
			//Phase 1: Get salt from stored value
			byte[] validationBytes = Convert.FromBase64String(validationHash);
			byte[] salt = new byte[16];
			Array.Copy(validationBytes, salt, 16);

			var computedHash = CreateSaltedPasswordHash(secret, salt);

			return computedHash.AsSpan().SequenceEqual(validationBytes);
		}

		/// <summary>
		/// The same secret always gives the same 36 bytes, which lets them serve as a repeatable
		/// key for the byte overloads.
		/// </summary>
		public static byte[] DeriveCryptographicKeyFromPassword(string secret)
		{
			//Some static salt which is used only for the cryptographic key derivation
			byte[] salt = new byte[16];

			return CreateSaltedPasswordHash(secret, salt);
		}

		public static string StringToBase64(string input)
		{
			// Non-ASCII characters become '?' before encoding; StringToBase64Utf8 keeps them.
			return Convert.ToBase64String(Encoding.ASCII.GetBytes(input));
		}

		public static string StringToBase64Utf8(string input)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
		}

		/// <summary>
		/// Decodes as UTF-16 little-endian, so it does not reverse StringToBase64 or
		/// StringToBase64Utf8.
		/// </summary>
		public static string Base64ToStringUnicode(string base64Enc)
		{
			byte[] barr = Convert.FromBase64String(base64Enc);
			return Encoding.Unicode.GetString(barr);
		}

		/// <summary>
		/// Encrypts the data for the current Windows user (DPAPI) and writes it to the stream.
		/// </summary>
		public static bool UserEncryptDataToStream(byte[] data, Stream stream)
		{
			// The blob is longer than data and has no length prefix, so the caller must keep its
			// length for UserDecryptDataFromStream.
			byte[] encrypted = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
			stream.Write(encrypted, 0, encrypted.Length);
			return true;
		}

		/// <summary>
		/// Reads what <see cref="UserEncryptDataToStream"/> wrote and decrypts it for the current user.
		/// </summary>
		public static byte[] UserDecryptDataFromStream(Stream stream, int length)
		{
			byte[] encrypted = new byte[length];
			// Throws EndOfStreamException if fewer than length bytes remain.
			stream.ReadExactly(encrypted, 0, length);
			return ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
		}

		public static string GetObfuscationKey()
		{
			string a = "OBFUSCATION_KEY_PLACEHOLDER";
			byte[] salt = new byte[15];
			int intValue = 5000;
			int num = 20;
			return Convert.ToBase64String(NetFxCrypto.DeriveBytes.GetBytes(a, salt, intValue, num));
		}

		/// <summary>
		/// The same password always gives the same key, which is how DecryptText recovers what
		/// EncryptText wrote.
		/// </summary>
		private static byte[] GetKey(string password)
		{
			byte[] salt = new byte[8]; //SymmetricKeySizeInBits = 64
			int iterations = 5000;
			int keyLengthInBytes = 16; //SymmetricKeySizeInBits 128

			return NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
		}
	}
}
