/*
 * Reads single bits from bytes through BitArray, where index 0 is the least significant bit.
 */
using System.Collections;

namespace Obdenix.S7.Types
{
    public static class Bit
    {
        public static bool FromByte(byte v, byte bitAdr)
        {
            BitArray bitArray = new BitArray(new[] { v });
            // A bitAdr above 7 throws, because the array holds only eight bits.
            return bitArray[bitAdr];
        }

        public static BitArray ToBitArray(byte[] bytes)
        {
            return new BitArray(bytes);
        }
    }
}
