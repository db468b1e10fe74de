namespace ERPConnect
{
    using System;
    using System.Globalization;
    using System.Xml;
    using Wellano.Common;

    /// <summary>
    /// A field of a structure or table row: its name, type, length and offset in bytes within the row.
    /// </summary>
    public sealed class RFCTableColumn : IHasName, IXmlPersist
    {
        private string name = string.Empty;

        public RFCTableColumn(string name)
        {
            Name = name;
        }

        public RFCTableColumn(string name, int length, RFCTYPE type)
            : this(name, length, 0, type)
        {
        }

        public RFCTableColumn(string name, int length, int decimals, RFCTYPE type)
            : this(name, length, decimals, type, 0)
        {
        }

        public RFCTableColumn(string name, int length, int decimals, RFCTYPE type, int offset)
        {
            Name = name;
            Length = length;
            Decimals = decimals;
            Type = type;
            Offset = offset;
        }

        public string Name
        {
            get => this.name;
            set => this.name = value == null ? string.Empty : value.Trim().ToUpperInvariant();
        }

        public RFCTYPE Type { get; set; }

        /// <summary>Length in bytes.</summary>
        public int Length { get; set; }

        public int Decimals { get; set; }

        /// <summary>Offset in bytes from the start of the row.</summary>
        public int Offset { get; set; }

        /// <summary>The fields of a column that is itself a structure or table; null for a scalar column.</summary>
        public RFCTableColumnCollection NestedColumns { get; set; }

        /// <summary>True for the single column of a table whose line type is no structure.</summary>
        public bool IsNonStructureLineType { get; set; }

        /// <summary>The initial value of a field of this column.</summary>
        internal object NewValue()
        {
            switch (Type)
            {
                case RFCTYPE.DATE: return "00000000";
                case RFCTYPE.TIME: return "000000";
                case RFCTYPE.BCD: return 0m;
                case RFCTYPE.FLOAT: return 0d;
                case RFCTYPE.INT: return 0;
                case RFCTYPE.INT2: return (short)0;
                case RFCTYPE.INT1: return (byte)0;
                case RFCTYPE.INT8: return 0L;
                case RFCTYPE.UTCLONG: return AbapTimestamp.InitialValue;
                case RFCTYPE.BYTE: return new byte[Length];
                case RFCTYPE.DECF16: return new byte[8];
                case RFCTYPE.DECF34: return new byte[16];
                case RFCTYPE.XSTRING: return new byte[0];
                case RFCTYPE.STRUCTURE: return new RFCStructure(NestedColumns ?? new RFCTableColumnCollection());
                case RFCTYPE.ITAB: return new RFCTable(Name, NestedColumns ?? new RFCTableColumnCollection());
                default: return string.Empty;
            }
        }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(XmlHelper.OriginalNameToXmlName(this.name));
            writer.WriteAttributeString("Type", Type.ToString());
            writer.WriteAttributeString("Length", Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Decimals", Decimals.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Offset", Offset.ToString(CultureInfo.InvariantCulture));
            if (NestedColumns != null)
            {
                ((IXmlPersist)NestedColumns).Write(writer);
            }

            writer.WriteEndElement();
        }

        void IXmlPersist.Write(XmlWriter writer) => Write(writer);

        void IXmlPersist.Read(XmlReader reader)
        {
            Name = XmlHelper.XmlNameToOriginalName(reader.Name);
            Type = (RFCTYPE)Enum.Parse(typeof(RFCTYPE), reader.GetAttribute("Type") ?? nameof(RFCTYPE.CHAR));
            Length = int.Parse(reader.GetAttribute("Length") ?? "0", CultureInfo.InvariantCulture);
            Decimals = int.Parse(reader.GetAttribute("Decimals") ?? "0", CultureInfo.InvariantCulture);
            Offset = int.Parse(reader.GetAttribute("Offset") ?? "0", CultureInfo.InvariantCulture);
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            reader.ReadStartElement();
            if (reader.IsStartElement("Structure"))
            {
                var nested = new RFCTableColumnCollection();
                ((IXmlPersist)nested).Read(reader);
                NestedColumns = nested;
            }

            reader.ReadEndElement();
        }
    }
}
