using System;
using System.Text;

namespace Obdenix.S7
{
    /// <summary>Sizes of the S7 variable types and the largest block read in one request.</summary>
    public static class S7Consts
    {
        /// <summary>Largest number of bytes S7Connection reads for one block of variables.</summary>
        public const int MaxBundelSize = 200;

        /// <summary>Bytes a variable of the type occupies (a string its full 256-byte form).</summary>
        public static int GetVarTypeLength(VarType varType) => varType switch
        {
            VarType.Bit or VarType.Byte or VarType.Char => 1,
            VarType.Word or VarType.UInt or VarType.Int => 2,
            VarType.DWord or VarType.UdInt or VarType.DInt or VarType.Real or VarType.Time => 4,
            VarType.String => 256,
            _ => 0
        };
    }

    /// <summary>Reads and writes S7 values in PLC byte order (big-endian).</summary>
    public static class S7Conversion
    {
        public static bool GetBitAt(byte[] buffer, int pos, int bit) => (buffer[pos] & (1 << (bit & 7))) != 0;

        public static void SetBitAt(ref byte[] buffer, int pos, int bit, bool value)
        {
            if (value) buffer[pos] |= (byte)(1 << (bit & 7));
            else buffer[pos] &= (byte)~(1 << (bit & 7));
        }

        public static short GetIntAt(byte[] buffer, int pos) => (short)((buffer[pos] << 8) | buffer[pos + 1]);

        public static ushort GetUIntAt(byte[] buffer, int pos) => (ushort)((buffer[pos] << 8) | buffer[pos + 1]);

        public static int GetDIntAt(byte[] buffer, int pos) =>
            (buffer[pos] << 24) | (buffer[pos + 1] << 16) | (buffer[pos + 2] << 8) | buffer[pos + 3];

        public static uint GetUdIntAt(byte[] buffer, int pos) => (uint)GetDIntAt(buffer, pos);

        public static float GetRealAt(byte[] buffer, int pos) => BitConverter.Int32BitsToSingle(GetDIntAt(buffer, pos));

        /// <summary>An S7 STRING: byte 0 the declared size, byte 1 the actual length, then the characters.</summary>
        public static string GetStringAt(byte[] buffer, int pos)
        {
            int length = Math.Min(buffer[pos + 1], buffer.Length - pos - 2);
            return Encoding.ASCII.GetString(buffer, pos + 2, Math.Max(0, length));
        }

        public static void SetIntAt(byte[] buffer, int pos, short value) => SetWordAt(buffer, pos, (ushort)value);

        public static void SetWordAt(byte[] buffer, int pos, ushort value)
        {
            buffer[pos] = (byte)(value >> 8);
            buffer[pos + 1] = (byte)value;
        }

        public static void SetDIntAt(byte[] buffer, int pos, int value) => SetDWordAt(buffer, pos, (uint)value);

        public static void SetDWordAt(byte[] buffer, int pos, uint value)
        {
            buffer[pos] = (byte)(value >> 24);
            buffer[pos + 1] = (byte)(value >> 16);
            buffer[pos + 2] = (byte)(value >> 8);
            buffer[pos + 3] = (byte)value;
        }

        public static void SetRealAt(byte[] buffer, int pos, float value) => SetDIntAt(buffer, pos, BitConverter.SingleToInt32Bits(value));

        /// <summary>Writes an S7 STRING of the declared size; longer text is cut.</summary>
        public static void SetStringAt(byte[] buffer, int pos, int maxLength, string value)
        {
            var bytes = Encoding.ASCII.GetBytes(value ?? string.Empty);
            int length = Math.Min(Math.Min(bytes.Length, maxLength), buffer.Length - pos - 2);
            buffer[pos] = (byte)maxLength;
            buffer[pos + 1] = (byte)length;
            Array.Copy(bytes, 0, buffer, pos + 2, length);
        }

        public static ushort GetCounterValueAt(ushort[] buffer, int index) => buffer[index];

        /// <summary>The value of a variable of the type at the byte offset (bit for Bit).</summary>
        public static object GetValueForVarType(byte[] buffer, VarType varType, int pos, int bit) => varType switch
        {
            VarType.Bit => GetBitAt(buffer, pos, bit),
            VarType.Byte => buffer[pos],
            VarType.Char => (char)buffer[pos],
            VarType.Int => GetIntAt(buffer, pos),
            VarType.Word or VarType.UInt => GetUIntAt(buffer, pos),
            VarType.DInt or VarType.Time => GetDIntAt(buffer, pos),
            VarType.DWord or VarType.UdInt => GetUdIntAt(buffer, pos),
            VarType.Real => GetRealAt(buffer, pos),
            VarType.String => GetStringAt(buffer, pos),
            _ => string.Empty
        };
    }

    /// <summary>Binary text conversions used to decode BCD timer values.</summary>
    public static class Conversion
    {
        /// <summary>The 16 bits of the value, most significant first.</summary>
        public static string ValToBinString(short value) => Convert.ToString((ushort)value, 2).PadLeft(16, '0');

        public static int BinStringToInt32(string text) => Convert.ToInt32(text, 2);
    }
}
