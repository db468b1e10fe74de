/*
 * Strips control characters from a string and keeps everything else in order. It removes C0 codes
 * below 0x20, DEL 0x7F and the C1 range 0x80 to 0x9F, so "a\tb" becomes "ab".
 */
namespace Wellano.Common
{
    internal sealed class StringFilter
    {
        /// <summary>
        /// This scratch array is reused across calls and grows to the longest input seen, so later
        /// calls need no new one.
        /// </summary>
        private char[] buffer = new char[1];

        public string RemoveControlCharacters(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var len = value.Length;

            if (len > buffer.Length)
            {
                buffer = new char[len];
            }

            var pos = 0;
            for (var i = 0; i < len; ++i)
            {
                // also removes non-ascii control
                if (value[i] >= 0x20 && value[i] != 0x7F)
                {
                    // also removes c1
                    if (value[i] < 0x80 || 0x9F < value[i])
                    {
                        buffer[pos++] = value[i];
                    }
                }
            }

            return new string(buffer, 0, pos);
        }
    }
}
