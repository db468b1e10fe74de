/*
 * Reader for big-endian data with two-byte characters. Each character is one UTF-16 unit stored
 * high byte first. The trims walk backwards in two-byte steps, so their results are always even.
 */
namespace ERPConnect
{
    internal sealed class RfcReaderBigEndianUnicode : RfcReaderBigEndian
    {
        internal unsafe RfcReaderBigEndianUnicode(byte* buffer)
            : base(buffer)
        {
        }

        protected override unsafe int TrimEndNul(int sizeInBytes)
        {
            // An odd trailing byte is ignored. Example: size 5 means 2 characters, and scanning
            // starts at offset 2.
            int charCount = sizeInBytes >> 1;
            if (charCount == 0)
            {
                return 0;
            }

            var buffer = this.Buffer;
            for (int i = checked(charCount << 1) - 2; 0 <= i; i -= 2)
            {
                // A unit counts as NUL only when both of its bytes are zero.
                if (checked(buffer[i] != 0 || buffer[i + 1] != 0))
                {
                    return checked(i + 2);
                }
            }

            return 0;
        }

        protected override unsafe int TrimEndSpace(int sizeInBytes)
        {
            int charCount = sizeInBytes >> 1;
            if (charCount == 0)
            {
                return 0;
            }

            var buffer = this.Buffer;
            for (int i = checked(charCount << 1) - 2; 0 <= i; i -= 2)
            {
                // A space is stored as 00 20 in this byte order.
                if (checked(buffer[i] != 0 || ((char)32) != buffer[i + 1]))
                {
                    return checked(i + 2);
                }
            }

            return 0;
        }

        protected override string ReadCharacter(int sizeInBytes, int sizeTrimmed)
        {
            var charCount = sizeTrimmed >> 1;
            char[] chars = new char[charCount];

            for (int k = 0; charCount > k; ++k)
            {
                // Each Read advances the cursor, so the high byte comes first, then the low byte.
                ushort u16 = checked((ushort)(this.Read() << 8));
                u16 = checked((ushort)(u16 | this.Read()));
                chars[k] = (char)(u16);
            }

            // The cursor has moved by the even trimmed length; skipping the rest lands it at the
            // field end.
            this.Skip(checked(sizeInBytes - sizeTrimmed));

            return new string(chars);
        }
    }
}
