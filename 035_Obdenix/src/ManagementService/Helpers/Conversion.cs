using System;

namespace Obdenix.ManagementService.Helpers;

public static class Conversion
{
    /// <summary>
    /// Reads a string of hex digits, as update files hold hashes and signatures, e.g. "0AFF" gives
    /// { 0x0A, 0xFF }.
    /// </summary>
    public static byte[] StringToByteArray(string hex) => Convert.FromHexString(hex ?? string.Empty);
}
