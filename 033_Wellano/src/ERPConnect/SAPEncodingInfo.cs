using System;
using System.Globalization;
using System.Text;

namespace ERPConnect
{
    /// <summary>
    /// SAP code page of a partner system and the .NET encoding of its character data.
    /// </summary>
    public sealed class SAPEncodingInfo
    {
        /// <summary>SAP code page 4103: UTF-16 little endian.</summary>
        public static SAPEncodingInfo DefaultLittleEndian { get; } = new SAPEncodingInfo(4103, true, false);

        /// <summary>SAP code page 4102: UTF-16 big endian.</summary>
        public static SAPEncodingInfo DefaultBigEndian { get; } = new SAPEncodingInfo(4102, true, true);

        public static SAPEncodingInfo UTF16LittleEndian => DefaultLittleEndian;

        public int SAPCodepage { get; }

        public bool TwoBytesPerCharacter { get; }

        public bool IsBigEndian { get; }

        public SAPEncodingInfo(int sapCodepage, bool twoBytesPerCharacter, bool isBigEndian)
        {
            SAPCodepage = sapCodepage;
            TwoBytesPerCharacter = twoBytesPerCharacter;
            IsBigEndian = isBigEndian;
        }

        public SAPEncodingInfo(SAPEncodingInfo other)
            : this(other.SAPCodepage, other.TwoBytesPerCharacter, other.IsBigEndian)
        {
        }

        internal static SAPEncodingInfo Create(string partnerCodepage, R3Connection connection)
            => Create(partnerCodepage, false);

        /// <summary>
        /// 4102 and 4103 are the UTF-16 code pages; any other code page is one byte per character, in the byte
        /// order the caller names.
        /// </summary>
        internal static SAPEncodingInfo Create(string partnerCodepage, bool nonUnicodeIsBigEndian)
        {
            if (!int.TryParse((partnerCodepage ?? string.Empty).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var codepage))
            {
                throw new ERPException("Invalid partner code page '" + partnerCodepage + "'");
            }

            switch (codepage)
            {
                case 4103: return DefaultLittleEndian;
                case 4102: return DefaultBigEndian;
                default: return new SAPEncodingInfo(codepage, false, nonUnicodeIsBigEndian);
            }
        }

        /// <summary>
        /// The .NET encoding of the character data of this code page.
        /// </summary>
        public Encoding GetEncoding()
        {
            if (TwoBytesPerCharacter)
            {
                return IsBigEndian ? Encoding.BigEndianUnicode : Wellano.Common.Encoding.Utf16LeNoBom.Instance;
            }

            int windowsCodepage;
            switch (SAPCodepage)
            {
                case 1100: return Encoding.Latin1;
                case 4110: return Wellano.Common.Encoding.Utf8NoPreamble.Instance;
                case 1160: windowsCodepage = 1252; break;
                case 1401: windowsCodepage = 28592; break;
                case 1500: windowsCodepage = 28595; break;
                case 1610: windowsCodepage = 28599; break;
                case 1700: windowsCodepage = 28597; break;
                case 1800: windowsCodepage = 28598; break;
                case 8000: windowsCodepage = 932; break;
                case 8300: windowsCodepage = 950; break;
                case 8400: windowsCodepage = 936; break;
                case 8500: windowsCodepage = 949; break;
                default: throw new NotSupportedException("SAP code page " + SAPCodepage.ToString(CultureInfo.InvariantCulture) + " is not supported");
            }

            return CodePagesEncodingProvider.Instance.GetEncoding(windowsCodepage);
        }
    }
}
