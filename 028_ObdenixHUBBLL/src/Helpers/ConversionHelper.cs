namespace Obdenix.HUB.BLL.Helpers;

/// <summary>
/// Conversions of the hex strings the runtime update package carries its signature and signing
/// certificate in.
/// </summary>
public static class ConversionHelper
{
    /// <summary>"0A1B" gives { 0x0A, 0x1B }; null gives an empty array.</summary>
    public static byte[] StringToByteArray(string hex) => Convert.FromHexString(hex ?? string.Empty);
}
