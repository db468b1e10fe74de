namespace ERPConnect
{
    internal sealed class RfcReaderLittleEndianUnicode : RfcReaderLittleEndian
    {
        internal unsafe RfcReaderLittleEndianUnicode(byte* buffer)
            : base(buffer)
        {
        }

        protected override unsafe int TrimEndNul(int sizeInBytes)
        {
            var buffer = (char*)this.Buffer;
            for (int i = (sizeInBytes >> 1) - 1; 0 <= i; --i)
            {
                if (buffer[i] != '\0')
                {
                    return checked((i + 1) << 1);
                }
            }

            return 0;
        }

        protected override unsafe int TrimEndSpace(int sizeInBytes)
        {
            var buffer = (char*)this.Buffer;
            for (int i = (sizeInBytes >> 1) - 1; 0 <= i; --i)
            {
                if (buffer[i] != ' ')
                {
                    return checked((i + 1) << 1);
                }
            }

            return 0;
        }

        protected override unsafe string ReadCharacter(int sizeInBytes, int sizeTrimmed)
        {
            var result = new string((char*)this.Buffer, 0, sizeTrimmed >> 1);
            this.Skip(sizeInBytes);
            return result;
        }
    }

    /// <summary>
    /// Limits of ABAP packed numbers (type P).
    /// </summary>
    internal static class CompressedNumber
    {
        /// <summary>A packed number has at most 16 bytes: 31 digits and the sign.</summary>
        internal const int MaxLength = 16;
    }
}
