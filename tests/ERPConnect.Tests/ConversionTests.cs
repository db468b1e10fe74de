using System;
using System.Runtime.InteropServices;
using ERPConnect;
using Xunit;

namespace ERPConnect.Tests
{
    /// <summary>
    /// The managed conversions between .NET values and the ABAP forms: packed numbers, dates, times and
    /// the container layout the RFC writer and reader share.
    /// </summary>
    public class ConversionTests
    {
        [Theory]
        [InlineData(new byte[] { 0x12, 0x34, 0x5C }, 2, "123.45")]
        [InlineData(new byte[] { 0x00, 0x00, 0x7D }, 1, "-0.7")]
        [InlineData(new byte[] { 0x9F }, 0, "9")]
        public void PackedNumbersBecomeDecimals(byte[] bcd, int decimals, string expected)
        {
            var value = AbapPackedNumber.ToDecimal(new ArraySegment<byte>(bcd), decimals);

            Assert.Equal(decimal.Parse(expected, System.Globalization.CultureInfo.InvariantCulture), value);
        }

        [Fact]
        public void PackedNumbersRejectMoreDecimalsThanDigits()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => AbapPackedNumber.ToDecimal(new ArraySegment<byte>(new byte[] { 0x1C }), 2));
        }

        [Fact]
        public void WrittenPackedNumbersReadBack()
        {
            var bytes = RfcWriter.ToPackedNumber(-1234.565m, 4, 2);

            Assert.Equal(new byte[] { 0x00, 0x12, 0x34, 0x57, }.Length, bytes.Length);
            Assert.Equal(-1234.57m, AbapPackedNumber.ToDecimal(new ArraySegment<byte>(bytes), 2));
            Assert.Throws<OverflowException>(() => RfcWriter.ToPackedNumber(100000m, 3, 2));
        }

        [Fact]
        public void DatesParseAndFormat()
        {
            var date = AbapDate.Parse("20240229");

            Assert.Equal("20240229", date.ToString());
            Assert.Equal(AbapDate.InitialValue, AbapDate.Parse("00000000"));
            Assert.Throws<FormatException>(() => AbapDate.Parse("2024-2-9"));
            Assert.Throws<ArgumentOutOfRangeException>(() => AbapDate.Parse("20230229"));
        }

        [Fact]
        public void StringsParseByAbapType()
        {
            Assert.Equal("ABC", AbapString.Parse("ABC   ", AbapType.CharacterString));
            Assert.Equal(-42, AbapString.Parse("42-", AbapType.FourByteInteger));
            Assert.Equal(new byte[] { 0xCA, 0xFE }, AbapString.Parse("CAFE", AbapType.ByteSequence));
            var timestamp = (AbapTimestamp)AbapString.Parse("2024-01-31 23:59:58.1234567", AbapType.NativeTimeStamp);
            Assert.Equal("2024-01-31T23:59:58.1234567", timestamp.ToString());
            Assert.Throws<OverflowException>(() => AbapString.Parse("256", AbapType.OneByteInteger));
        }

        /// <summary>Lengths are in bytes, so character fields take twice as many in a Unicode layout.</summary>
        private static RFCTableColumnCollection Columns(int charSize) => new RFCTableColumnCollection
        {
            { "MATNR", 18 * charSize, 0, RFCTYPE.CHAR },
            { "MENGE", 7, 3, RFCTYPE.BCD },
            { "POSNR", 6 * charSize, 0, RFCTYPE.NUM },
            { "COUNT", 4, 0, RFCTYPE.INT },
            { "PRICE", 8, 0, RFCTYPE.FLOAT },
            { "BUDAT", 8 * charSize, 0, RFCTYPE.DATE },
            { "FLAGS", 2, 0, RFCTYPE.BYTE },
        };

        [Theory]
        [InlineData(4103)]
        [InlineData(4102)]
        [InlineData(1100)]
        public unsafe void StructuresRoundTripThroughTheContainerLayout(int codepage)
        {
            var encoding = codepage == 4103 ? SAPEncodingInfo.DefaultLittleEndian
                : codepage == 4102 ? SAPEncodingInfo.DefaultBigEndian
                : new SAPEncodingInfo(1100, false, true);
            var columns = Columns(encoding.TwoBytesPerCharacter ? 2 : 1);
            columns.Align(encoding.TwoBytesPerCharacter);
            var source = new RFCStructure(columns)
            {
                ["MATNR"] = "Ä-100",
                ["MENGE"] = -12.5m,
                ["POSNR"] = "10",
                ["COUNT"] = -3,
                ["PRICE"] = 0.25,
                ["BUDAT"] = "20240131",
                ["FLAGS"] = new byte[] { 0xAB, 0xCD },
            };

            var buffer = Marshal.AllocHGlobal(columns.RowLength);
            try
            {
                ((IRfcSerializable)source).Write(new RfcWriter((byte*)buffer, encoding));
                var target = new RFCStructure(columns);
                ((IRfcSerializable)target).Read(RfcReader.Create((byte*)buffer, encoding));

                Assert.Equal("Ä-100", target["MATNR"]);
                Assert.Equal(-12.5m, target["MENGE"]);
                Assert.Equal("000010", target["POSNR"]);
                Assert.Equal(-3, target["COUNT"]);
                Assert.Equal(0.25, target["PRICE"]);
                Assert.Equal("20240131", target["BUDAT"]);
                Assert.Equal(new byte[] { 0xAB, 0xCD }, target["FLAGS"]);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public unsafe void Decf16ParameterIsReadBack()
        {
            var bytes = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var parameter = new RFCParameter("EV_AMOUNT", RFCTYPE.DECF16, 8);

            fixed (byte* buffer = bytes)
            {
                ((IRfcSerializable)parameter).Read(RfcReader.Create(buffer, SAPEncodingInfo.DefaultLittleEndian));
            }

            Assert.Equal(bytes, parameter.ParamValue);
        }

        [Fact]
        public unsafe void NumericTextLongerThanItsFieldIsRejected()
        {
            var buffer = stackalloc byte[12];
            var writer = new RfcWriter(buffer, SAPEncodingInfo.DefaultLittleEndian);

            Assert.Throws<ArgumentOutOfRangeException>(() => writer.Write("1234567", 12, 0, RFCTYPE.NUM));
        }
    }
}
