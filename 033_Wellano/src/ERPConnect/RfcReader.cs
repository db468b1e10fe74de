/*
 * Reads typed SAP field values from an unmanaged buffer through a cursor, the Buffer pointer,
 * which every read advances past the bytes it consumes. Fields must therefore be read in buffer
 * order. Create picks one of four subclasses by character width and byte order. The subclasses
 * supply integer, float, trimming and character decoding, and Read(size, decimals, type)
 * dispatches to them by RFCTYPE.
 */
namespace ERPConnect
{
    using System;

    internal abstract class RfcReader
    {
        /// <summary>
        /// Scratch space reused by every packed-number read, so no array is allocated per field.
        /// </summary>
        private readonly byte[] bcdBuffer = new byte[16];

        /// <summary>
        /// Implementations decode sizeTrimmed bytes and then leave the cursor past the full
        /// sizeInBytes, so trimmed padding is skipped as well.
        /// </summary>
        protected abstract string ReadCharacter(int sizeInBytes, int sizeTrimmed);

        protected abstract double ReadFloat();

        protected abstract int ReadInteger4Bytes();

        protected abstract short ReadInteger2Bytes();

        protected abstract long ReadInteger8Bytes();

        /// <summary>
        /// The trims inspect the bytes at the current cursor without moving it and return the
        /// length to keep.
        /// </summary>
        protected abstract int TrimEndNul(int sizeInBytes);

        protected abstract int TrimEndSpace(int sizeInBytes);

        protected unsafe RfcReader(byte* buffer)
        {
            if (null == buffer)
            {
                throw new ArgumentNullException("buffer");
            }

            this.Buffer = buffer;
        }

        /// <summary>
        /// Returns null rather than throwing for a null buffer. Example: two bytes per character
        /// plus big-endian gives RfcReaderBigEndianUnicode. Single-byte readers also receive the
        /// encoding used to decode text.
        /// </summary>
        internal static unsafe RfcReader Create(byte* buffer, SAPEncodingInfo sapEncodingInfo)
        {
            if (null == buffer)
            {
                return null;
            }

            if (sapEncodingInfo.TwoBytesPerCharacter)
            {
                if (sapEncodingInfo.IsBigEndian)
                {
                    return new RfcReaderBigEndianUnicode(buffer);
                }

                return new RfcReaderLittleEndianUnicode(buffer);
            }

            if (sapEncodingInfo.IsBigEndian)
            {
                return new RfcReaderBigEndianNonUnicode(buffer, sapEncodingInfo.GetEncoding());
            }

            return new RfcReaderLittleEndianNonUnicode(buffer, sapEncodingInfo.GetEncoding());
        }

        internal unsafe byte* Buffer { get; set; }

        protected unsafe byte Read()
        {
            byte result = *(this.Buffer);
            // Pointer steps go through nuint inside checked, so advancing past the end of the
            // address range throws OverflowException instead of wrapping.
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + 1u);
            return result;
        }

        internal unsafe void Skip(int count)
        {
            if (0 == count)
            {
                return;
            }

            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + unchecked((nuint)count));
        }

        private unsafe decimal ReadPackedNumber(int sizeInBytes, int decimalsCount)
        {
            // Only sizes from 1 to CompressedNumber.MaxLength are accepted, and the check runs
            // before the cursor moves.
            if (CompressedNumber.MaxLength < sizeInBytes || 1 > sizeInBytes)
            {
                throw new System.ArgumentOutOfRangeException("sizeInBytes");
            }

            System.Runtime.InteropServices.Marshal.Copy(new IntPtr(this.Buffer), this.bcdBuffer, 0, sizeInBytes);
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + unchecked((nuint)sizeInBytes));

            // The segment limits decoding to this field's bytes, so leftovers from an earlier,
            // longer field in bcdBuffer are ignored.
            var data = new ArraySegment<byte>(this.bcdBuffer, 0, sizeInBytes);
            return AbapPackedNumber.ToDecimal(data, decimalsCount);
        }

        private byte ReadInteger1Byte()
        {
            return this.Read();
        }

        private unsafe byte[] ReadRaw(int size)
        {
            var result = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(new IntPtr(this.Buffer), result, 0, size);
            this.Buffer = (byte*)checked(unchecked((nuint)this.Buffer) + unchecked((nuint)size));
            return result;
        }

        internal object Read(int sizeInBytes, int decimals, RFCTYPE rfcType)
        {
            switch (rfcType)
            {
                case RFCTYPE.CHAR:
                    {
                        // NULs are trimmed first, then spaces. Example: single-byte "AB  " plus
                        // two NULs with size 6 gives 4, then 2, returns "AB", and the cursor moves
                        // 6 bytes.
                        var sizeTrimmed = this.TrimEndNul(sizeInBytes);
                        sizeTrimmed = this.TrimEndSpace(sizeTrimmed);
                        return this.ReadCharacter(sizeInBytes, sizeTrimmed);
                    }

                case RFCTYPE.DATE:
                case RFCTYPE.TIME:
                case RFCTYPE.NUM:
                    {
                        // These types drop only trailing NULs; trailing spaces stay in the string.
                        var sizeTrimmed = this.TrimEndNul(sizeInBytes);
                        return this.ReadCharacter(sizeInBytes, sizeTrimmed);
                    }

                case RFCTYPE.BCD:
                    return this.ReadPackedNumber(sizeInBytes, decimals);

                // Numeric reads consume their fixed widths of 4, 2, 1 or 8 bytes, and sizeInBytes
                // is not used for them.
                case RFCTYPE.INT:
                    return this.ReadInteger4Bytes();

                case RFCTYPE.INT2:
                    return this.ReadInteger2Bytes();

                case RFCTYPE.INT1:
                    return this.ReadInteger1Byte();

                case RFCTYPE.INT8:
                    return this.ReadInteger8Bytes();

                case RFCTYPE.FLOAT:
                    return this.ReadFloat();

                case RFCTYPE.BYTE:
                    return this.ReadRaw(sizeInBytes);

                case RFCTYPE.UTCLONG:
                    {
                        // The checked cast throws OverflowException when the 8 bytes read as a
                        // negative signed value.
                        ulong value = checked((ulong)this.ReadInteger8Bytes());
                        return new AbapTimestamp(value);
                    }

                // Decimal floating-point fields are returned as raw bytes, 8 or 16, without
                // decoding.
                case RFCTYPE.DECF16:
                    return this.ReadRaw(8);

                case RFCTYPE.DECF34:
                    return this.ReadRaw(16);

                // Any other type, for example STRING or ITAB, throws, and the cursor is left where
                // it was.
                default:
                    throw new NotSupportedException(Messages.Typenotsupportedinthiscontext);
            }
        }
    }
}
