using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Canonical path identity: both sides of every path compare use this one Normalize, so a
/// trailing separator can never make the same folder look two different ways.
/// </summary>
internal static class PathIdentity
{
    /// <summary>
    /// GetFullPath resolves relative paths against the current directory; trimming makes "C:\\A\\"
    /// equal "C:\\A". A drive root such as "C:\\" becomes "C:".
    /// </summary>
    public static string Normalize(string path) => Path.GetFullPath(path ?? "").TrimEnd('\\', '/');

    public static string HashOf(string path)
    {
        string normalized = Normalize(path).ToUpperInvariant();
        using SHA256 sha = SHA256.Create();
        // Upper-cased first, so paths that differ only in case hash alike; the key is the first 8
        // bytes of SHA-256 as 16 hex characters.
        return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(normalized))[..8]);
    }
}
