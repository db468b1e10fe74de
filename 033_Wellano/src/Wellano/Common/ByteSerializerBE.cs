/*
 * Writes and reads 16-, 32- and 64-bit integers, chars and doubles to and from a byte array in
 * big-endian order, with the most significant byte at the lowest offset. Each unsigned integer
 * overload first asks the base class's IsBufferBigEnough for room. If that fails, it returns that
 * method's out value without touching the buffer. Otherwise it returns the number of bytes written
 * or read. Signed and char overloads cast to the unsigned type of the same width and delegate, and
 * the reads hand back a zero value whenever the count they get is negative. The double overloads
 * go through the 64-bit integer path and reinterpret the bits with pointers.
 */
namespace Wellano.Common
{
    internal sealed class ByteSerializerBE : ByteSerializer
    {
        public override int Write(byte[] buffer, int offset, ushort value)
        {
            if (!IsBufferBigEnough(buffer, offset, sizeof(ushort), out int result))
            {
                return result;
            }

            unchecked
            {
                // The low byte goes last, so 0x1234 is stored as 0x12 at offset and 0x34 at offset
                // + 1.
                buffer[offset + 1] = (byte)value;
                buffer[offset] = (byte)(value >> 8);
            }

            return sizeof(ushort);
        }

        public override int Write(byte[] buffer, int offset, short value)
        {
            return Write(buffer, offset, (ushort)value);
        }

        public override int Write(byte[] buffer, int offset, uint value)
        {
            if (!IsBufferBigEnough(buffer, offset, sizeof(uint), out int result))
            {
                return result;
            }

            unchecked
            {
                // Bytes are filled from the end backwards, shifting 8 more bits each step, so
                // 0x01020304 becomes 01 02 03 04 starting at offset.
                buffer[offset + 3] = (byte)value;
                buffer[offset + 2] = (byte)(value >> 8);
                buffer[offset + 1] = (byte)(value >> 16);
                buffer[offset] = (byte)(value >> 24);
            }

            return sizeof(uint);
        }

        public override int Write(byte[] buffer, int offset, int value)
        {
            return Write(buffer, offset, (uint)value);
        }

        public override int Write(byte[] buffer, int offset, ulong value)
        {
            if (!IsBufferBigEnough(buffer, offset, sizeof(ulong), out int result))
            {
                return result;
            }

            unchecked
            {
                // The same pattern runs over eight bytes, so 0x0102030405060708 is stored as 01 02
                // 03 04 05 06 07 08.
                buffer[offset + 7] = (byte)value;
                buffer[offset + 6] = (byte)(value >> 8);
                buffer[offset + 5] = (byte)(value >> 16);
                buffer[offset + 4] = (byte)(value >> 24);
                buffer[offset + 3] = (byte)(value >> 32);
                buffer[offset + 2] = (byte)(value >> 40);
                buffer[offset + 1] = (byte)(value >> 48);
                buffer[offset] = (byte)(value >> 56);
            }

            return sizeof(ulong);
        }

        public override int Write(byte[] buffer, int offset, long value)
        {
            return Write(buffer, offset, (ulong)value);
        }

        public override int Read(byte[] buffer, int offset, out ulong value)
        {
            if (!IsBufferBigEnough(buffer, offset, sizeof(ulong), out int numBytesRead))
            {
                value = 0;
                return numBytesRead;
            }

            unchecked
            {
                // Each byte is widened to ulong before shifting. A byte alone is promoted to int,
                // whose shift count is masked to 5 bits, so << 56 would act as << 24 and the high
                // bytes would land in the wrong place.
                value = (ulong)buffer[offset] << 56 |
                        (ulong)buffer[offset + 1] << 48 |
                        (ulong)buffer[offset + 2] << 40 |
                        (ulong)buffer[offset + 3] << 32 |
                        (ulong)buffer[offset + 4] << 24 |
                        (ulong)buffer[offset + 5] << 16 |
                        (ulong)buffer[offset + 6] << 8 |
                        buffer[offset + 7];
            }

            return sizeof(ulong);
        }

        public override int Read(byte[] buffer, int offset, out long value)
        {
            int numBytesRead = Read(buffer, offset, out ulong ulongValue);

            // Only a negative count is treated as failure here; the value is zeroed and the count
            // is passed on unchanged.
            if (numBytesRead < 0)
            {
                value = 0;
                return numBytesRead;
            }

            value = (long)ulongValue;
            return numBytesRead;
        }

        public override int Read(byte[] buffer, int offset, out uint value)
        {
            if (!IsBufferBigEnough(buffer, offset, sizeof(uint), out int result))
            {
                value = 0;
                return result;
            }

            unchecked
            {
                value = (uint)buffer[offset] << 24 | (uint)buffer[offset + 1] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 3];
            }

            return sizeof(uint);
        }

        public override int Read(byte[] buffer, int offset, out int value)
        {
            int numBytesRead = Read(buffer, offset, out uint intValue);

            if (numBytesRead < 0)
            {
                value = 0;
                return numBytesRead;
            }

            value = (int)intValue;
            return numBytesRead;
        }

        public override int Read(byte[] buffer, int offset, out ushort value)
        {
            if (!IsBufferBigEnough(buffer, offset, sizeof(ushort), out int result))
            {
                value = 0;
                return result;
            }

            // Bytes 0xFF, 0xFE give bits 0xFFFE, which never exceeds 16 bits, so the narrowing
            // cast below loses nothing.
            var bits = (uint)buffer[offset] << 8 | buffer[offset + 1];

            unchecked
            {
                value = (ushort)bits;
            }

            return sizeof(ushort);
        }

        public override int Read(byte[] buffer, int offset, out short value)
        {
            int numBytesRead = Read(buffer, offset, out ushort ushortValue);

            if (numBytesRead < 0)
            {
                value = 0;
                return numBytesRead;
            }

            value = (short)ushortValue;
            return numBytesRead;
        }

        public override unsafe int Read(byte[] buffer, int offset, out double value)
        {
            EnsureLittleEndian();

            if (!IsBufferBigEnough(buffer, offset, sizeof(double), out int result))
            {
                value = 0.0;
                return result;
            }

            // The room check above has already passed, so the count from the 64-bit read is
            // discarded. The big-endian bytes are assembled into a ulong by value, and that
            // ulong's bit pattern is then taken as the double.
            _ = Read(buffer, offset, out ulong bits);

            value = *(double*)&bits;
            return sizeof(double);
        }

        public override int Read(byte[] buffer, int offset, out char value)
        {
            int numBytesRead = Read(buffer, offset, out ushort ushortValue);

            if (numBytesRead < 0)
            {
                value = '\0';
                return numBytesRead;
            }

            // Reads one UTF-16 code unit stored as two big-endian bytes.
            value = (char)ushortValue;
            return numBytesRead;
        }

        public override int Write(byte[] buffer, int offset, char value)
        {
            return Write(buffer, offset, (ushort)value);
        }

        public override unsafe int Write(byte[] buffer, int offset, double value)
        {
            EnsureLittleEndian();

            // The double's 64 bits are taken as a long through a pointer. The ulong overload then
            // does the room check and writes them in big-endian order.
            return Write(buffer, offset, (ulong)(*(long*)&value));
        }
    }
}
