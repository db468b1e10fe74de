/*
 * Converts between raw 16-bit register values and floats. Convert picks decimal, floating-point or
 * plain widening by data format. Floating point joins each pair of registers into one 32-bit
 * float, with the byte order deciding which register supplies the low half. ConvertFromFloat
 * splits each float back into two registers using the same pairing.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Linq;

namespace Obdenix.Designer.Helpers
{
    public static class ModbusHelper
    {
        /// <summary>
        /// The output has as many values as input registers for decimal and other formats, and half
        /// as many for floating point.
        /// </summary>
        public static float[] Convert(ushort[] input, DataFormat dataFormat, bool signed, ByteOrder byteOrder)
        {
            float[] temp;

            switch (dataFormat)
            {
                case DataFormat.Decimal:
                    temp = ConvertDecimal(input, signed);
                    break;
                case DataFormat.FloatingPoint:
                    temp = ConvertFloat(input, byteOrder);
                    break;
                default:
                    // Other formats only widen each register to float, so 65535 stays 65535.
                    temp = input.ForEach<ushort, float>((s) => s).ToArray();
                    break;
            }

            return temp;
        }

        public static ushort[] ConvertFromFloat(float[] input, ByteOrder byteOrder)
        {
            // Two registers per float, so three floats give six registers.
            var output = new ushort[input.Length * 2];

            for (int i = 0; i < output.Length; i += 2)
            {
                byte[] bytes = BitConverter.GetBytes(input[i / 2]);

                switch (byteOrder)
                {
                    // MiddleEndian writes the low half of the float's bits first and BigEndian
                    // writes the high half first, mirroring ConvertFloat. On a little-endian
                    // machine, 1.0f (bits 0x3F800000) becomes [0x3F80, 0x0000] with BigEndian.
                    case ByteOrder.MiddleEndian:
                        {
                            output[i] = BitConverter.ToUInt16(bytes, 0);
                            output[i + 1] = BitConverter.ToUInt16(bytes, 2);
                            break;
                        }
                    case ByteOrder.BigEndian:
                        {
                            output[i] = BitConverter.ToUInt16(bytes, 2);
                            output[i + 1] = BitConverter.ToUInt16(bytes, 0);
                            break;
                        }
                }
            }

            return output;
        }

        private static float[] ConvertDecimal(ushort[] input, bool signed)
        {
            // Signed reinterprets each register as short, so 65535 becomes -1; unsigned keeps
            // 65535.
            return input.ForEach(s => signed ? (short)s : (float) s).ToArray();
        }

        private static float[] ConvertFloat(ushort[] input, ByteOrder byteOrder)
        {
            // Each float needs two registers, so an odd count cannot be paired.
            if (input.Length % 2 != 0)
            {
                throw new InvalidOperationException(
                    "To be interpreted as floating point, the amount of read registers has to be even.");
            }

            var output = new float[input.Length / 2];

            for (int i = 0; i < input.Length; i += 2)
            {
                byte[] bytes0 = BitConverter.GetBytes(input[i]);
                byte[] bytes1 = BitConverter.GetBytes(input[i + 1]);
                byte[] intermediateBytes = Array.Empty<byte>();

                switch (byteOrder)
                {
                    case ByteOrder.MiddleEndian:
                        {
                            // MiddleEndian and the default put the first register in the low half,
                            // while BigEndian puts the second register there. With BigEndian,
                            // registers [0x3F80, 0x0000] give 0x3F800000, which is 1.0 on a
                            // little-endian machine.
                            intermediateBytes = new byte[]
                            {
                                bytes0[0],
                                bytes0[1],
                                bytes1[0],
                                bytes1[1]
                            };
                            break;
                        }
                    case ByteOrder.BigEndian:
                        {
                            intermediateBytes = new byte[]
                            {
                                bytes1[0],
                                bytes1[1],
                                bytes0[0],
                                bytes0[1]
                            };
                            break;
                        }
                    default:
                        {
                            intermediateBytes = new byte[]
                            {
                                bytes0[0],
                                bytes0[1],
                                bytes1[0],
                                bytes1[1]
                            };
                            break;
                        }
                }

                // Each pair starting at index i fills output slot i / 2.
                output[i / 2] = BitConverter.ToSingle(intermediateBytes, 0);
            }

            return output;
        }
    }
}
