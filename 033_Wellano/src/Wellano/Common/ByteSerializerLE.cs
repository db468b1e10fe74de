/*
 * Writes and reads the same types as the big-endian serializer, but in little-endian order, with
 * the least significant byte at the lowest offset. Unsigned integer overloads check room through
 * the base class's IsBufferBigEnough and return its out value untouched on failure; otherwise they
 * return the byte count. Signed and char overloads cast to the unsigned type of the same width and
 * delegate, and the reads turn a negative count into a zero value. Doubles are not assembled byte
 * by byte. Instead their eight bytes are copied as raw memory through a pinned pointer, after an
 * EnsureLittleEndian call.
 */
namespace Wellano.Common
{
    internal sealed class ByteSerializerLE : ByteSerializer
    {
        public override int Write(byte[] buffer, int offset, ushort value)
        {
            if (!IsBufferBigEnough(buffer, offset, sizeof(ushort), out int result))
            {
                return result;
            }

            unchecked
            {
                // 0x1234 is stored as 0x34 at offset and 0x12 at offset + 1.
                buffer[offset] = (byte)value;
                buffer[offset + 1] = (byte)(value >> 8);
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
                // Each step shifts 8 more bits right and stores the low byte at the next higher
                // offset, so 0x01020304 becomes 04 03 02 01.
                buffer[offset] = (byte)value;
                buffer[offset + 1] = (byte)(value >> 8);
                buffer[offset + 2] = (byte)(value >> 16);
                buffer[offset + 3] = (byte)(value >> 24);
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
                buffer[offset] = (byte)value;
                buffer[offset + 1] = (byte)(value >> 8);
                buffer[offset + 2] = (byte)(value >> 16);
                buffer[offset + 3] = (byte)(value >> 24);
                buffer[offset + 4] = (byte)(value >> 32);
                buffer[offset + 5] = (byte)(value >> 40);
                buffer[offset + 6] = (byte)(value >> 48);
                buffer[offset + 7] = (byte)(value >> 56);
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
                // Bytes are widened to ulong before shifting, because a byte promoted to int has
                // its shift count masked to 5 bits and << 32 or more would misplace it. The first
                // byte needs no shift; OR with the ulong terms widens it.
                value = buffer[offset] |
                        (ulong)buffer[offset + 1] << 8 |
                        (ulong)buffer[offset + 2] << 16 |
                        (ulong)buffer[offset + 3] << 24 |
                        (ulong)buffer[offset + 4] << 32 |
                        (ulong)buffer[offset + 5] << 40 |
                        (ulong)buffer[offset + 6] << 48 |
                        (ulong)buffer[offset + 7] << 56;
            }

            return sizeof(ulong);
        }

        public override int Read(byte[] buffer, int offset, out long value)
        {
            int numBytesRead = Read(buffer, offset, out ulong ulongValue);

            // Only a negative count is treated as failure; the value is zeroed and the count is
            // returned as is.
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
                // Bytes 0x04, 0x03, 0x02, 0x01 at offset give 0x01020304.
                value = buffer[offset] | (uint)buffer[offset + 1] << 8 | (uint)buffer[offset + 2] << 16 | (uint)buffer[offset + 3] << 24;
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

            // bits is a uint holding at most 0xFFFF, so the narrowing cast below keeps the whole
            // value.
            var bits = buffer[offset] | (uint)buffer[offset + 1] << 8;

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

            // The eight bytes at offset are read as one double straight from memory, so they are
            // taken in the host's memory order.
            fixed (byte* ptr = &buffer[offset])
            {
                value = *(double*)ptr;
            }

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

            // Reads one UTF-16 code unit from two little-endian bytes.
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

            if (!IsBufferBigEnough(buffer, offset, sizeof(double), out int result))
            {
                return result;
            }

            // Stores the double's eight bytes in the host's memory order through the pinned
            // pointer. This overload does its own room check above because it does not go through
            // an integer overload.
            fixed (byte* ptr = &buffer[offset])
            {
                *(double*)ptr = value;
            }

            return sizeof(double);
        }
    }
}
