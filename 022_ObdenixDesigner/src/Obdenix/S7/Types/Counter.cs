using System;

namespace Obdenix.S7.Types
{
    public static class Counter
    {
        public static ushort FromByteArray(byte[] bytes)
        {
            // Exactly two bytes are required.
            if (bytes.Length != 2)
                throw new ArgumentException($"Wrong number of bytes. Bytes array must contain 2 bytes.");
            // bytes[0] is the high byte: { 0x12, 0x34 } becomes 0x1234 (4660).
            return FromBytes(bytes[1], bytes[0]);
        }

        /// <summary>
        /// Convert 2 ASCII bytes to a single 16-bit value.
        /// Eg. '0' and '0' become 0x3030 (12336) since the ASCII value of '0' is 0x30 (48)
        /// </summary>
        public static ushort FromBytes(byte loVal, byte hiVal)
        {
            return (ushort)(hiVal * 256 + loVal);
        }

        /// <summary>
        /// The following method takes the supplied counter value and converts it to two bytes
        /// which represent the string. Eg. for a value of 12336 (0x3030) it will produce 2 bytes
        /// 0x30 and 0x30 which represent the string '00' in ASCII.
        /// </summary>
        public static byte[] ToByteArray(ushort value)
        {
            byte[] data = new byte[2];
            // Writes high byte first: 4660 gives data[1] = 0x34, then the remaining value drops to
            // 4608 and data[0] = 0x12.
            int n = 2;
            long remaining = value;
            for (int index = 0; index < n; ++index)
            {
                long place = (long)Math.Pow(256, index);
                long result = remaining / place;
                data[n - index - 1] = (byte)(result & 255);
                remaining -= data[n - index - 1] * place;
            }
            return data;
        }

        /// <summary>
        /// An empty input gives an empty array; each value contributes two bytes, high byte first.
        /// </summary>
        public static byte[] ToByteArray(ushort[] value)
        {
            ByteArray res = new ByteArray();
            foreach (ushort s in value)
            {
                res.Add(ToByteArray(s));
            }
            return res.Array;
        }

        /// <summary>
        /// Converts an array of bytes to an equal array of ASCII 16 bits values
        /// </summary>
        public static ushort[] ToArray(byte[] bytes)
        {
            // An odd trailing byte is dropped: 5 bytes give 2 values.
            var counter = new ushort[bytes.Length / 2];
            var offset = 0;
            for (var i = 0; i < bytes.Length / 2; i++)
            {
                counter[i] = FromByteArray(new[] { bytes[offset++], bytes[offset++] });
            }

            return counter;
        }
    }
}
