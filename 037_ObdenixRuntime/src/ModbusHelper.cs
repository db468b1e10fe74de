using System;
using System.Linq;
using Obdenix;

namespace Obdenix.Runtime;

/// <summary>
/// Provides helper methods for handling Modbus data.
/// </summary>
public static class ModbusHelper
{
    /// <summary>
    /// Converts a <see cref="ushort"/> array to a <see cref="float"/> array based on the provided <see cref="DataFormat"/>.
    /// </summary>
    /// <param name="input">Input Array</param>
    /// <param name="dataFormat">Data format used to convert. See <see cref="DataFormat"/></param>
    public static float[] Convert(ushort[] input, DataFormat dataFormat, bool signed, ByteOrder byteOrder)
    {
        return dataFormat switch
        {
            DataFormat.Decimal => ConvertDecimal(input, signed),
            DataFormat.FloatingPoint => ConvertFloat(input, byteOrder),
            _ => input.ForEach(s => (float)s).ToArray()
        };
    }
    
    /// <summary>
    /// Converts a <see cref="float"/> array to an <see cref="ushort"/> array based on the provided <see cref="ByteOrder"/>.
    /// Used to write to registers.
    /// </summary>
    /// <param name="input">Input Array</param>
    /// <param name="byteOrder">Byteorder used to convert. See <see cref="ByteOrder"/></param>
    public static ushort[] ConvertFromFloat(float[] input, ByteOrder byteOrder)
    {
        // Each float occupies two 16-bit registers, so the output is twice the input length.
        var result = new ushort[input.Length * 2];
        for (var i = 0; i < result.Length; i += 2)
        {
            var bytes = BitConverter.GetBytes(input[i / 2]);
            // LittleEndian puts the low word of the platform's byte layout first; BigEndian swaps
            // only the word order, while bytes within each word stay as BitConverter produced
            // them.
            if (byteOrder == ByteOrder.LittleEndian)
            {
                result[i] = BitConverter.ToUInt16(bytes, 0);
                result[i + 1] = BitConverter.ToUInt16(bytes, 2);
            }
            else if (byteOrder == ByteOrder.BigEndian)
            {
                result[i] = BitConverter.ToUInt16(bytes, 2);
                result[i + 1] = BitConverter.ToUInt16(bytes, 0);
            }
        }
        return result;
    }

    /// <summary>
    /// Converts a <see cref="ushort"/> array to a <see cref="float"/> array.
    /// </summary>
    private static float[] ConvertDecimal(ushort[] input, bool signed)
    {
        // Signed reinterprets the register as two's complement, so 65535 becomes -1 rather than
        // 65535.
        return input.ForEach(s => signed ? (float)(short)s : (float)s).ToArray();
    }

    private static float[] ConvertFloat(ushort[] input, ByteOrder byteOrder)
    {
        // Two registers make one float, so an odd count cannot be split into whole values.
        if (input.Length % 2 != 0)
            throw new InvalidOperationException("To be interpreted as floating point, the amount of read registers has to be even.");

        var result = new float[input.Length / 2];
        for (var i = 0; i < input.Length; i += 2)
        {
            var first = BitConverter.GetBytes(input[i]);
            var second = BitConverter.GetBytes(input[i + 1]);
            var fourBytes = Array.Empty<byte>();
            // This is the inverse of ConvertFromFloat: BigEndian treats the second register as the
            // low word.
            if (byteOrder == ByteOrder.BigEndian)
                fourBytes = [second[0], second[1], first[0], first[1]];
            else
                fourBytes = [first[0], first[1], second[0], second[1]];
            result[i / 2] = BitConverter.ToSingle(fourBytes, 0);
        }
        return result;
    }
    
}
