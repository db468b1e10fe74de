// Stand-in for the PCLCrypto library, which no registry serves: only the members this code base
// calls, handing on to System.Security.Cryptography (AES-CBC with PKCS7 padding, PBKDF2 with HMAC-SHA1).
using System;
using System.IO;
using Sys = System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public enum CryptoStreamMode
    {
        Read,
        Write
    }

    public interface ICryptoTransform : Sys.ICryptoTransform
    {
    }

    public interface ICryptographicKey : IDisposable
    {
        /// <summary>Key size in bits.</summary>
        int KeySize { get; }
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface ISymmetricKeyAlgorithmProviderFactory
    {
        ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm);
    }

    public interface ICryptographicEngine
    {
        ICryptoTransform CreateEncryptor(ICryptographicKey key, byte[] iv = null);

        ICryptoTransform CreateDecryptor(ICryptographicKey key, byte[] iv = null);
    }

    public static class WinRTCrypto
    {
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new AesProviderFactory();

        public static ICryptographicEngine CryptographicEngine { get; } = new AesEngine();
    }

    public class CryptoStream : Sys.CryptoStream
    {
        public CryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
            : base(stream, transform, mode == CryptoStreamMode.Read ? Sys.CryptoStreamMode.Read : Sys.CryptoStreamMode.Write)
        {
        }
    }

    internal sealed class AesProviderFactory : ISymmetricKeyAlgorithmProviderFactory
    {
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new AesProvider();
    }

    internal sealed class AesProvider : ISymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new AesKey(keyMaterial);
    }

    internal sealed class AesKey : ICryptographicKey
    {
        public AesKey(byte[] keyMaterial)
        {
            Aes = Sys.Aes.Create();
            Aes.Mode = Sys.CipherMode.CBC;
            Aes.Padding = Sys.PaddingMode.PKCS7;
            Aes.Key = keyMaterial;
        }

        public Sys.Aes Aes { get; }

        public int KeySize => Aes.KeySize;

        public void Dispose() => Aes.Dispose();
    }

    internal sealed class AesEngine : ICryptographicEngine
    {
        // Without an IV, CBC starts from a block of zeros, so the same key always decrypts what it encrypted.
        public ICryptoTransform CreateEncryptor(ICryptographicKey key, byte[] iv = null)
        {
            var aes = ((AesKey)key).Aes;
            return new Transform(aes.CreateEncryptor(aes.Key, iv ?? new byte[aes.BlockSize / 8]));
        }

        public ICryptoTransform CreateDecryptor(ICryptographicKey key, byte[] iv = null)
        {
            var aes = ((AesKey)key).Aes;
            return new Transform(aes.CreateDecryptor(aes.Key, iv ?? new byte[aes.BlockSize / 8]));
        }
    }

    internal sealed class Transform : ICryptoTransform
    {
        private readonly Sys.ICryptoTransform _inner;

        public Transform(Sys.ICryptoTransform inner) => _inner = inner;

        public bool CanReuseTransform => _inner.CanReuseTransform;
        public bool CanTransformMultipleBlocks => _inner.CanTransformMultipleBlocks;
        public int InputBlockSize => _inner.InputBlockSize;
        public int OutputBlockSize => _inner.OutputBlockSize;

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
            => _inner.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            => _inner.TransformFinalBlock(inputBuffer, inputOffset, inputCount);

        public void Dispose() => _inner.Dispose();
    }
}

namespace PCLCrypto.NetFxCrypto
{
    /// <summary>PBKDF2 (RFC 2898, HMAC-SHA1); 024 imports this namespace and calls DeriveBytes.GetBytes.</summary>
    public static class DeriveBytes
    {
        public static byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
            => Sys.Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, Sys.HashAlgorithmName.SHA1, countBytes);
    }
}

/// <summary>
/// Callers under "using PCLCrypto;" write NetFxCrypto.DeriveBytes.GetBytes(...), while 024 imports
/// PCLCrypto.NetFxCrypto as a namespace; a type may not share that namespace's full name, so this
/// entry point stands in the global namespace and hands on to it.
/// </summary>
public static class NetFxCrypto
{
    public static class DeriveBytes
    {
        public static byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
            => PCLCrypto.NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, countBytes);
    }
}
