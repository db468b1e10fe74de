namespace ERPConnect
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Settings and conversions of the XML form that <see cref="RFCFunction.SaveToXML()"/> writes.
    /// </summary>
    internal static class XmlHelper
    {
        internal static readonly XmlWriterSettings writerSettings = new XmlWriterSettings
        {
            Encoding = Wellano.Common.Encoding.Utf8NoPreamble.Instance,
            Indent = true,
        };

        internal static readonly XmlReaderSettings readerSettings = new XmlReaderSettings
        {
            IgnoreWhitespace = true,
            IgnoreComments = true,
        };

        /// <summary>
        /// ABAP names may hold characters XML names cannot, such as the slashes of a namespace (/BIC/NAME):
        /// those are encoded as _xHHHH_.
        /// </summary>
        internal static string OriginalNameToXmlName(string name) => XmlConvert.EncodeLocalName(name);

        internal static string XmlNameToOriginalName(string xmlName) => XmlConvert.DecodeName(xmlName);

        internal static string ScalarToXmlPersist(object value, RFCTYPE type)
        {
            switch (type)
            {
                case RFCTYPE.BYTE:
                case RFCTYPE.XSTRING:
                case RFCTYPE.DECF16:
                case RFCTYPE.DECF34:
                    return Convert.ToBase64String((byte[])value);
                case RFCTYPE.UTCLONG:
                    return ((AbapTimestamp)value).Ticks.ToString(CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads a scalar back; null gives the initial value of the type.
        /// </summary>
        internal static object XmlPersistToScalar(string text, RFCTYPE type)
        {
            var empty = string.IsNullOrEmpty(text);
            switch (type)
            {
                case RFCTYPE.BCD: return empty ? 0m : decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case RFCTYPE.FLOAT: return empty ? 0d : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case RFCTYPE.INT: return empty ? 0 : int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case RFCTYPE.INT2: return empty ? (short)0 : short.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case RFCTYPE.INT1: return empty ? (byte)0 : byte.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case RFCTYPE.INT8: return empty ? 0L : long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case RFCTYPE.UTCLONG: return empty ? AbapTimestamp.InitialValue : new AbapTimestamp(ulong.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture));
                case RFCTYPE.BYTE:
                case RFCTYPE.XSTRING:
                case RFCTYPE.DECF16:
                case RFCTYPE.DECF34:
                    return empty ? new byte[0] : Convert.FromBase64String(text);
                default: return text ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// Forward-only reader of the XML data that SAP sends for deep parameters.
    /// </summary>
    internal sealed class SlimXmlReader
    {
        private readonly XmlReader reader;

        internal SlimXmlReader(TextReader textReader)
        {
            this.reader = XmlReader.Create(textReader, XmlHelper.readerSettings);
            this.reader.MoveToContent();
        }

        internal string Name => XmlHelper.XmlNameToOriginalName(this.reader.LocalName);

        internal bool IsStartElement => this.reader.NodeType == XmlNodeType.Element;

        internal bool IsEmptyElement => this.reader.IsEmptyElement;

        internal bool Read() => this.reader.Read();

        internal void Skip() => this.reader.Skip();

        /// <summary>
        /// Reads the text of the current element and moves past its end.
        /// </summary>
        internal string ReadElementText() => this.reader.ReadElementContentAsString();

        /// <summary>
        /// Moves past the end tag of the element the reader stands in.
        /// </summary>
        internal void ReadEndElement()
        {
            if (this.reader.NodeType == XmlNodeType.EndElement)
            {
                this.reader.Read();
            }
        }
    }
}
