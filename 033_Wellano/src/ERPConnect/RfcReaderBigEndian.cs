/*
 * Assembles numbers most-significant byte first from successive single-byte reads, for data stored
 * big-endian. Floats reuse the 8-byte integer path and reinterpret its bits as a double.
 */
namespace ERPConnect
{
    using System;

    internal abstract class RfcReaderBigEndian : RfcReader
    {
        protected unsafe RfcReaderBigEndian(byte* buffer)
            : base(buffer)
        {
        }

        protected override long ReadInteger8Bytes()
        {
            unchecked
            {
                // Operands are evaluated left to right, so the first byte read lands in the top
                // position.
                return (long)Read() << 56
                    | (long)Read() << 48
                    | (long)Read() << 40
                    | (long)Read() << 32
                    | (long)Read() << 24
                    | (long)Read() << 16
                    | (long)Read() << 8
                    | Read();
            }
        }

        protected override double ReadFloat()
        {
            return BitConverter.Int64BitsToDouble(this.ReadInteger8Bytes());
        }

        protected override int ReadInteger4Bytes()
        {
            unchecked
            {
                // Example: bytes 00 00 01 02 give 258; a first byte of 0x80 or more sets the sign
                // bit.
                return Read() << 24
                    | Read() << 16
                    | Read() << 8
                    | Read();
            }
        }

        protected override short ReadInteger2Bytes()
        {
            unchecked
            {
                // Casting through ushort keeps the sign. Example: FF FE gives -2.
                return (short)(ushort)((Read() << 8) | Read());
            }
        }
    }
}
