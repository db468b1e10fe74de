/*
 * Tests, sets and clears one bit of a byte, using the mask 2 to the power of bit.
 */
using System;

namespace Obdenix.S7.Types
{
    public static class Boolean
    {
        public static bool GetValue(byte value, int bit)
        {
            // For value 5 and bit 2 the mask is 4, so 5 & 4 is nonzero and the result is true.
            if ((value & (int)(Math.Pow(2, (double)bit))) != 0)
            {
                return true;
            }
            return false;
        }
        
        public static byte SetBit(byte value, int bit)
        {
            return (byte)(value | (byte)(Math.Pow(2, (double)bit)));
        }
        
        public static byte ClearBit(byte value, int bit)
        {
            return (byte)(value & (byte)~((byte)(Math.Pow(2, (double)bit))));
        }
    }
}
