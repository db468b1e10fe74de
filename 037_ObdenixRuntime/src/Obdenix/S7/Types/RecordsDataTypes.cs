using System;

namespace Obdenix.S7.Types
{
    /// <summary>
    /// PLC double words are stored high byte first: bytes[0] is the most significant byte.
    /// </summary>
    public static class DWord
    {
        public static uint FromByteArray(byte[] bytes)
        {
            // Needs at least 4 bytes, and bytes past the fourth are ignored. Example: {0x12, 0x34,
            // 0x56, 0x78} gives 0x12345678.
            return FromBytes(bytes[3], bytes[2], bytes[1], bytes[0]);
        }

        /// <summary>
        /// v1 is the least significant byte and v4 the most significant. The sum is built as a
        /// double, which holds any uint value exactly before the cast.
        /// </summary>
        public static uint FromBytes(byte v1, byte v2, byte v3, byte v4)
        {
            return (uint) (v1 + (v2 * Math.Pow(2, 8)) + (v3 * Math.Pow(2, 16)) + (v4 * Math.Pow(2, 24)));
        }

        ///<summary>Converts a UInt32 to a DWord (PLC)</summary>
        ///<param name="value">The Value</param>
        public static byte[] ToByteArray(uint value)
        {
            byte[] result = new byte[4];
            var size = 4;

            // Fills the array from the end, low byte first, so the output is high byte first.
            // Example: 0x12345678 gives {0x12, 0x34, 0x56, 0x78}, which FromByteArray reads back
            // unchanged.
            long reminder = value;
            for (int i = 0; i < size; i++)
            {
                long div = (long)Math.Pow(256, i);
                long resDiv = reminder / div;

                result[size - i - 1] = (byte)(resDiv & 0xFF);
                reminder -= result[size - i - 1] * div;
            }

            return result;
        }

        ///<summary>Converts a UInt32 Array to a DWord (PLC)</summary>
        ///<param name="value">The Value</param>
        public static byte[] ToByteArray(uint[] value)
        {
            var result = new ByteArray();

            foreach (var val in value)
            {
                result.Add(ToByteArray(val));
            }

            return result.Array;
        }

        ///<summary>Transform a byte array (PLC) into a UInt32 array</summary>
        ///<param name="bytes">The ByteArray</param>
        public static uint[] ToArray(byte[] bytes)
        {
            // Trailing bytes that do not fill a whole 4-byte group are dropped.
            var result = new uint[bytes.Length / 4];
            var index = 0;

            for (var i = 0; i < (bytes.Length / 4); i++)
            {
                // C# evaluates the index++ operands left to right, so the byte order is kept.
                result[i] = FromByteArray( new []{ bytes[index++], bytes[index++] , bytes[index++] , bytes[index++] });
            }

            return result;
        }
    }

    public static class String
    {
        ///<summary>Converts a string to a Byte (PLC String)</summary>
        ///<param name="value">The Value</param>
        public static byte[] ToByteArray(string value)
        {
            // Writes one byte per character and adds no length header. Characters outside ASCII
            // are encoded as '?'.
            char[] charArray = value.ToCharArray();
            byte[] byteArray = new byte[value.Length];
            for (int i = 0; i <= charArray.Length - 1; i++)
            {
                byteArray[i] = (byte)Asc(charArray[i].ToString());
            }
            return byteArray;
        }

        ///<summary>Transform a byte array (PLC) into a S7 String</summary>
        ///<param name="bytes">The ByteArray</param>
        public static string FromByteArray(byte[] bytes)
        {
            // Every byte is decoded, so the caller must pass only the text bytes.
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Returns 0 when the encoder yields no bytes for the character.
        /// </summary>
        private static Int32 Asc(string s)
        {
            var ascii = System.Text.Encoding.ASCII.GetBytes(s);

            if (ascii.Length == 0)
                return 0;

            return ascii[0];
        }
    }

    public static class Timer
    {
        ///<summary>Transform a byte array (PLC) into a timer</summary>
        ///<param name="bytes">The ByteArray</param>
        public static double FromByteArray(byte[] bytes)
        {
            double result = 0;
            string s;
            // Builds the word from bytes[0] as the high byte. The Substring calls below need a
            // binary string of at least 16 characters.
            s = Conversion.ValToBinString((Int16)Word.FromBytes(bytes[1], bytes [0]));
            // Characters 4 to 15 hold three 4-bit digits: hundreds, tens and units.
            result = Conversion.BinStringToInt32(s.Substring(4, 4)) * 100;
            result += Conversion.BinStringToInt32(s.Substring(8, 4)) * 10;
            result += Conversion.BinStringToInt32(s.Substring(12, 4));
            // Characters 2 and 3 select the time base. Example: digits 1, 2, 3 with base "01" give
            // 123 * 0.1 = 12.3.
            switch (s.Substring(2, 2))
            {
                case "00":
                    result *= 0.01;
                    break;
                case "01":
                    result *= 0.1;
                    break;
                case "10":
                    result *= 1;
                    break;
                case "11":
                    result *= 10;
                    break;
            }
            return result;
        }

        ///<summary>Converts a UInt16 to a Byte (PLC) Array</summary>
        ///<param name="value">The Value</param>
        public static byte[] ToByteArray(UInt16 value)
        {
            byte[] result = new byte[2];
            var size = 2;

            // Writes the raw value high byte first. It does not build the digit and time-base
            // layout that FromByteArray reads.
            long reminder = value;
            for (int i = 0; i < size; i++)
            {
                long div = (long)Math.Pow(256, i);
                long resDiv = reminder / div;

                result[size - i - 1] = (byte)(resDiv & 0xFF);
                reminder -= result[size - i - 1] * div;
            }

            return result;
        }

        ///<summary>Converts a UInt16 Array to a (PLC) byte Array</summary>
        ///<param name="value">The Value</param>
        public static byte[] ToByteArray(UInt16[] value)
        {
            var result = new ByteArray();

            foreach (var val in value)
            {
                result.Add(ToByteArray(val));
            }

            return result.Array;
        }

        ///<summary>Transform a byte array (PLC) into a timer array</summary>
        ///<param name="bytes">The ByteArray</param>
        public static double[] ToArray(byte[] bytes)
        {
            // Each timer takes 2 bytes, and an odd trailing byte is dropped.
            var result = new double[bytes.Length / 2];
            var index = 0;

            for (int i = 0; i < (bytes.Length / 2); i++)
            {
                result[i] = FromByteArray(new[] { bytes[index++], bytes[index++] });
            }

            return result;
        }
    }

    public static class Word
    {

        ///<summary>Transform a byte array (PLC) into a UInt16/Word</summary>
        ///<param name="bytes">The ByteArray</param>
        public static UInt16 FromByteArray(byte[] bytes)
        {

            // Exactly two bytes are accepted. Any other length throws.
            if (bytes.Length != 2)
                throw new ArgumentException("Wrong number of bytes. Bytes array must contain 2 bytes.");

            // bytes[0] is the high byte. Example: {0x12, 0x34} gives 0x1234.
            return FromBytes(bytes[1], bytes[0]);
        }

        ///<summary>Transform 2 Bytes (PLC) into a UInt16/Word</summary>
        ///<param name="loVal">The least important byte</param>
        ///<param name="hiVal">The most important byte</param>
        public static UInt16 FromBytes(byte loVal, byte hiVal)
        {
            // Note the parameter order: the low byte comes first.
            return (UInt16)((hiVal << 8) + loVal);
        }

        ///<summary>Converts a UInt16 to a Byte (PLC) Array</summary>
        ///<param name="value">The Value</param>
        public static byte[] ToByteArray(UInt16 value)
        {
            byte[] result = new byte[2];
            var size = 2;

            long reminder = value;
            for (int i = 0; i < size; i++)
            {
                long div = (long)Math.Pow(256, i);
                long resDiv = reminder / div;

                result[size - i - 1] = (byte)(resDiv & 0xFF);
                reminder -= result[size - i - 1] * div;
            }

            return result;
        }

        ///<summary>Converts a UInt16 Array to a Byte Array (PLC)</summary>
        ///<param name="value">The Value</param>
        public static byte[] ToByteArray(UInt16[] value)
        {
            var result = new ByteArray();

            foreach (var val in value)
            {
                result.Add(ToByteArray(val));
            }

            return result.Array;
        }

        ///<summary>Transform a byte array (PLC) into a UInt16 array</summary>
        ///<param name="bytes">The ByteArray</param>
        public static UInt16[] ToArray(byte[] bytes)
        {
            // Each word takes 2 bytes, and an odd trailing byte is dropped.
            var result = new ushort[bytes.Length / 2];
            var index = 0;
            for (int i = 0; i < (bytes.Length / 2); i++)
            {
                var value = new[] { bytes[index++], bytes[index++] };
                result[i] = FromByteArray(value);
            }

            return result;
        }
    }
}
