/*
 * Converts a single byte to and from a one-element array.
 */
using System;

namespace Obdenix.S7.Types
{
    public static class Byte
    {
        public static byte[] ToByteArray(byte value)
        {
            return new[] { value };
        }

        public static byte FromByteArray(byte[] bytes)
        {
            // Any other length, including empty, throws rather than taking the first byte.
            if (bytes.Length != 1)
                throw new ArgumentException($"Wrong number of bytes. Bytes array must contain 1 bytes.");
            return bytes[0];
        }
    }
}
