namespace ERPConnect
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Writes values into a container buffer in the layout <see cref="RfcReader"/> reads: characters in the
    /// partner's code page, padded with blanks, numbers in the partner's byte order and packed numbers as
    /// BCD with the sign in the last half-byte.
    /// </summary>
    internal sealed class RfcWriter
    {
        private readonly SAPEncodingInfo encodingInfo;
        private readonly Encoding encoding;

        internal unsafe RfcWriter(byte* buffer, SAPEncodingInfo sapEncodingInfo)
        {
            if (null == buffer)
            {
                throw new ArgumentNullException("buffer");
            }

            this.Buffer = buffer;
            this.encodingInfo = sapEncodingInfo ?? throw new ArgumentNullException(nameof(sapEncodingInfo));
            this.encoding = sapEncodingInfo.GetEncoding();
        }

        internal unsafe byte* Buffer { get; set; }

        internal SAPEncodingInfo EncodingInfo => this.encodingInfo;

        internal unsafe void Skip(int count)
        {
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + unchecked((nuint)count));
        }

        private unsafe void WriteBytes(byte[] bytes, int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.Buffer[i] = bytes[i];
            }

            this.Skip(count);
        }

        /// <summary>
        /// Writes the integer's lowest <paramref name="size"/> bytes in the partner's byte order.
        /// </summary>
        private void WriteInteger(long value, int size)
        {
            var bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            var ordered = new byte[size];
            for (int i = 0; i < size; i++)
            {
                ordered[this.encodingInfo.IsBigEndian ? size - 1 - i : i] = bytes[i];
            }

            this.WriteBytes(ordered, size);
        }

        private void WriteFloat(double value)
        {
            this.WriteInteger(BitConverter.DoubleToInt64Bits(value), 8);
        }

        /// <summary>
        /// Writes text left-aligned into <paramref name="sizeInBytes"/> bytes and fills the rest with blanks.
        /// Text that does not fit is cut at a whole character.
        /// </summary>
        private void WriteCharacter(string value, int sizeInBytes)
        {
            int charSize = this.encodingInfo.TwoBytesPerCharacter ? 2 : 1;
            var bytes = this.encoding.GetBytes(value ?? string.Empty);
            int count = Math.Min(bytes.Length, sizeInBytes - (sizeInBytes % charSize));
            count -= count % charSize;
            var padded = new byte[sizeInBytes];
            Array.Copy(bytes, padded, count);
            var blank = this.encoding.GetBytes(" ");
            for (int i = count; i + blank.Length <= sizeInBytes; i += blank.Length)
            {
                Array.Copy(blank, 0, padded, i, blank.Length);
            }

            this.WriteBytes(padded, sizeInBytes);
        }

        /// <summary>
        /// Writes a number right-aligned into <paramref name="sizeInBytes"/> bytes of digits, with leading
        /// zeros. A number with more digits than fit throws.
        /// </summary>
        private void WriteNumericCharacter(string value, int sizeInBytes)
        {
            int charCount = this.encodingInfo.TwoBytesPerCharacter ? sizeInBytes >> 1 : sizeInBytes;
            var digits = (value ?? string.Empty).Trim();
            if (digits.Length > charCount)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "Value has more digits than the field holds");
            }

            this.WriteCharacter(digits.PadLeft(charCount, '0'), sizeInBytes);
        }

        /// <summary>
        /// Converts a decimal into a packed number of <paramref name="sizeInBytes"/> bytes with
        /// <paramref name="decimals"/> places after the point: two digits a byte, the last half-byte the sign
        /// (0xC positive, 0xD negative). Places beyond <paramref name="decimals"/> are rounded away from zero.
        /// </summary>
        internal static byte[] ToPackedNumber(decimal value, int sizeInBytes, int decimals)
        {
            if (CompressedNumber.MaxLength < sizeInBytes || 1 > sizeInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeInBytes));
            }

            int digitCount = (2 * sizeInBytes) - 1;
            var rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            var digits = Math.Abs(rounded).ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture).Replace(".", string.Empty);
            digits = digits.TrimStart('0');
            if (digits.Length > digitCount)
            {
                throw new OverflowException("Value " + value.ToString(CultureInfo.InvariantCulture) + " does not fit into a packed number of " + sizeInBytes.ToString(CultureInfo.InvariantCulture) + " bytes");
            }

            digits = digits.PadLeft(digitCount, '0');
            var result = new byte[sizeInBytes];
            for (int i = 0; i < digitCount; i++)
            {
                int nibble = digits[i] - '0';
                result[i / 2] |= (byte)(i % 2 == 0 ? nibble << 4 : nibble);
            }

            result[sizeInBytes - 1] |= (byte)(rounded < 0 ? 0xD : 0xC);
            return result;
        }

        internal void Write(object value, int sizeInBytes, int decimals, RFCTYPE rfcType)
        {
            switch (rfcType)
            {
                case RFCTYPE.CHAR:
                case RFCTYPE.DATE:
                case RFCTYPE.TIME:
                    this.WriteCharacter(Convert.ToString(value, CultureInfo.InvariantCulture), sizeInBytes);
                    break;
                case RFCTYPE.NUM:
                    this.WriteNumericCharacter(Convert.ToString(value, CultureInfo.InvariantCulture), sizeInBytes);
                    break;
                case RFCTYPE.BCD:
                    this.WriteBytes(ToPackedNumber(Convert.ToDecimal(value, CultureInfo.InvariantCulture), sizeInBytes, decimals), sizeInBytes);
                    break;
                case RFCTYPE.INT:
                    this.WriteInteger(Convert.ToInt32(value, CultureInfo.InvariantCulture), 4);
                    break;
                case RFCTYPE.INT2:
                    this.WriteInteger(Convert.ToInt16(value, CultureInfo.InvariantCulture), 2);
                    break;
                case RFCTYPE.INT1:
                    this.WriteInteger(Convert.ToByte(value, CultureInfo.InvariantCulture), 1);
                    break;
                case RFCTYPE.INT8:
                    this.WriteInteger(Convert.ToInt64(value, CultureInfo.InvariantCulture), 8);
                    break;
                case RFCTYPE.UTCLONG:
                    this.WriteInteger(checked((long)((AbapTimestamp)value).Ticks), 8);
                    break;
                case RFCTYPE.FLOAT:
                    this.WriteFloat(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case RFCTYPE.BYTE:
                case RFCTYPE.DECF16:
                case RFCTYPE.DECF34:
                    {
                        int size = rfcType == RFCTYPE.DECF16 ? 8 : rfcType == RFCTYPE.DECF34 ? 16 : sizeInBytes;
                        var bytes = (byte[])value;
                        var padded = new byte[size];
                        Array.Copy(bytes, padded, Math.Min(bytes.Length, size));
                        this.WriteBytes(padded, size);
                        break;
                    }

                default:
                    throw new NotSupportedException(Messages.Typenotsupportedinthiscontext);
            }
        }
    }
}
