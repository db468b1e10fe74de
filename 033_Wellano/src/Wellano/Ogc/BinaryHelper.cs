/*
 * Wraps a byte array to read and write 32- and 64-bit unsigned integers and doubles at given
 * offsets. Big-endian order is assembled by shifts, and the machine's native order goes through
 * BitConverter and pointers. The struct holds only the array reference and the length taken at
 * construction, so every copy of it shares and changes the same bytes. The write methods test the
 * range against that cached length before touching the array.
 */
using System;

namespace Wellano.Ogc
{
    public readonly struct BinaryHelper
    {
        readonly byte[] value;
        readonly int length;

        public BinaryHelper(in byte[] value)
        {
            this.value = value;
            length = value.Length;
        }

        /// <summary>
        /// Reads and writes the shared array directly; the setter works on this readonly struct
        /// because only the array reference is readonly, not its contents.
        /// </summary>
        public byte this[in int i]
        {
            get => value[i];
            set => this.value[i] = value;
        }

        public byte[] Value => value;

        public static void EnsureLittleEndian()
        {
            if (!BitConverter.IsLittleEndian)
                throw new NotSupportedException($"Not supported on big endian architectures.");
        }

        /// <summary>
        /// Most significant byte first: bytes 12 34 56 78 at the offset give 0x12345678.
        /// </summary>
        public uint ToUint32BigEndian(in int offset) => checked((uint)value[offset] << 24)
            | (uint)value[offset + 1] << 16
            | (uint)value[offset + 2] << 8
            | value[offset + 3];

        public ulong ToUint64BigEndian(in int offset) => checked((ulong)value[offset] << 56)
            | (ulong)value[offset + 1] << 48
            | (ulong)value[offset + 2] << 40
            | (ulong)value[offset + 3] << 32
            | (ulong)value[offset + 4] << 24
            | (ulong)value[offset + 5] << 16
            | (ulong)value[offset + 6] << 8
            | value[offset + 7];

        /// <summary>
        /// Reinterprets the 64 bits assembled in big-endian order as the bit pattern of an IEEE
        /// double, with no numeric conversion.
        /// </summary>
        public unsafe double ToDoubleBigEndian(in int offset)
        {
            ulong d = ToUint64BigEndian(offset);
            return *(double*)&d;
        }

        public uint ToUint32Native(in int offset) => BitConverter.ToUInt32(value, offset);

        public double ToDoubleNative(in int offset) => BitConverter.ToDouble(value, offset);

        public void ToBytesBigEndian(in uint uint32, in int offset)
        {
            // checked makes an offset near int.MaxValue throw OverflowException instead of
            // wrapping around and slipping past the length test.
            if (length < checked(offset + 4))
                throw new IndexOutOfRangeException();

            value[offset] = (byte)(uint32 >> 24);
            value[offset + 1] = (byte)(uint32 >> 16);
            value[offset + 2] = (byte)(uint32 >> 8);
            value[offset + 3] = (byte)uint32;
        }

        public void ToBytesBigEndian(in ulong uint64, in int offset)
        {
            if (length < checked(offset + 8))
                throw new IndexOutOfRangeException();

            value[offset] = (byte)(uint64 >> 56);
            value[offset + 1] = (byte)(uint64 >> 48);
            value[offset + 2] = (byte)(uint64 >> 40);
            value[offset + 3] = (byte)(uint64 >> 32);
            value[offset + 4] = (byte)(uint64 >> 24);
            value[offset + 5] = (byte)(uint64 >> 16);
            value[offset + 6] = (byte)(uint64 >> 8);
            value[offset + 7] = (byte)uint64;
        }

        public unsafe void ToBytesBigEndian(double d, in int offset)
        {
            ulong uint64 = *(ulong*)&d;
            ToBytesBigEndian(uint64, offset);
        }

        /// <summary>
        /// Stores in the machine's own byte order through a pointer pinned at the offset, after the
        /// same range test as the big-endian writers.
        /// </summary>
        public unsafe void ToBytesNative(in uint uint32, in int offset)
        {
            if (length < checked(offset + 4))
                throw new IndexOutOfRangeException();

            fixed (byte* destination = &value[offset])
                *(int*)destination = (int)uint32;
        }

        public unsafe void ToBytesNative(in double d, in int offset)
        {
            if (length < checked(offset + 8))
                throw new IndexOutOfRangeException();

            fixed (byte* destination = &value[offset])
                *(double*)destination = d;
        }
    }
}
