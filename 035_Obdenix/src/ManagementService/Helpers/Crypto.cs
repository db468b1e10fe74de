using System.IO;
using System.Security.Cryptography;

namespace Obdenix.ManagementService.Helpers;

/// <summary>
/// Hash and signature checks of update files.
/// </summary>
public static class Crypto
{
    public static byte[] GetSha512(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return SHA512.HashData(stream);
    }

    /// <summary>
    /// Checks an RSA signature (SHA-512, PKCS#1) of the data with the public key given as RSA XML;
    /// throws CryptographicException when it does not match.
    /// </summary>
    public static void CheckSignature(byte[] data, byte[] signature, string publicKeyXml)
    {
        using var rsa = RSA.Create();
        rsa.FromXmlString(publicKeyXml);
        if (!rsa.VerifyData(data, signature, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1))
        {
            throw new CryptographicException("The signature does not match the data.");
        }
    }
}
