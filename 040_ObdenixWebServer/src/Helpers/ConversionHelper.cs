using System;

namespace Obdenix.WebServer.Helpers;

public static class ConversionHelper
{
    /// <summary>
    /// Reads a string of hex digits, as the update files hold signatures and certificates, e.g.
    /// "0AFF" gives { 0x0A, 0xFF }; an empty string gives no bytes.
    /// </summary>
    public static byte[] StringToByteArray(string hex) => Convert.FromHexString(hex ?? string.Empty);
}
