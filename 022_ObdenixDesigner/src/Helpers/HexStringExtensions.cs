using System;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Hex text as the update files store signatures and certificates ("0A1B..."), and its bytes.
    /// </summary>
    public static class HexStringExtensions
    {
        public static byte[] StringToByteArray(this string hex) => Convert.FromHexString(hex ?? string.Empty);
    }
}
