/*
 * Reads numbers by dereferencing the cursor directly as double, int, short or long, then advancing
 * by that width. Values are taken in the host's byte order, which matches this data on
 * little-endian hosts.
 */
namespace ERPConnect
{
    internal abstract class RfcReaderLittleEndian : RfcReader
    {
        protected unsafe RfcReaderLittleEndian(byte* buffer)
            : base(buffer)
        {
        }

        protected override unsafe double ReadFloat()
        {
            // Reads 8 bytes at the cursor as a double, then moves the cursor past them.
            double result = *(double*)(this.Buffer);
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + 8u);
            return result;
        }

        protected override unsafe int ReadInteger4Bytes()
        {
            int result = *(int*)(this.Buffer);
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + 4u);
            return result;
        }

        protected override unsafe short ReadInteger2Bytes()
        {
            short result = *(short*)(this.Buffer);
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + 2u);
            return result;
        }

        protected override unsafe long ReadInteger8Bytes()
        {
            long result = *(long*)(this.Buffer);
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + 8u);
            return result;
        }
    }
}
