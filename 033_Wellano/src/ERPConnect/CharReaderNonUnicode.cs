/*
 * Measures and decodes text stored as one byte per character in an unmanaged buffer. The two
 * static trims scan backwards and return how many leading bytes remain once trailing NUL or space
 * bytes are dropped. ReadCharacter turns a byte count into a string using the constructor's
 * encoding. None of these methods moves the pointer; the calling reader does that.
 */
namespace ERPConnect
{
    using System;
    using System.Text;

    internal sealed class CharReaderNonUnicode
    {
        private readonly Encoding encoding;

        internal CharReaderNonUnicode(Encoding encoding)
        {
            this.encoding = encoding ?? throw new ArgumentNullException("encoding");
        }

        internal static unsafe int TrimEndNul(int sizeInBytes, byte* buffer)
        {
            if (sizeInBytes == 0)
            {
                return 0;
            }

            // Example: bytes 41 42 00 00 with size 4 return 2, and an all-zero buffer returns 0.
            for (int i = sizeInBytes - 1; 0 <= i; --i)
            {
                if (buffer[i] != 0)
                {
                    return checked(i + 1);
                }
            }

            return 0;
        }

        internal static unsafe int TrimEndSpace(int sizeInBytes, byte* buffer)
        {
            if (sizeInBytes == 0)
            {
                return 0;
            }

            for (int i = sizeInBytes - 1; 0 <= i; --i)
            {
                if (' ' != buffer[i])
                {
                    return checked(i + 1);
                }
            }

            return 0;
        }

        internal unsafe string ReadCharacter(int sizeInBytes, byte* buffer)
        {
            // A zero count returns the empty string without touching the buffer.
            return sizeInBytes == 0 ? string.Empty : new string((sbyte*)buffer, 0, sizeInBytes, this.encoding);
        }
    }
}
