namespace ERPConnect
{
    using System;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// A structure value: one field value for each column of <see cref="Columns"/>. A table row is one too.
    /// </summary>
    public sealed class RFCStructure : IRfcSerializable, IXmlValue, IXmlPersist
    {
        private object[] values = new object[0];

        public RFCStructure()
            : this(new RFCTableColumnCollection())
        {
        }

        public RFCStructure(RFCTableColumnCollection columns)
        {
            Columns = columns ?? throw new ArgumentNullException(nameof(columns));
        }

        public RFCTableColumnCollection Columns { get; }

        /// <summary>The table the row belongs to; null for a structure parameter.</summary>
        public RFCTable Table { get; internal set; }

        /// <summary>Length of the structure in bytes.</summary>
        public int Length => Columns.RowLength;

        /// <summary>
        /// Fields not yet set hold the initial value of their column.
        /// </summary>
        public object this[int index]
        {
            get
            {
                EnsureValues();
                return this.values[index] ??= Columns[index].NewValue();
            }
            set
            {
                EnsureValues();
                this.values[index] = value ?? throw new ArgumentNullException(nameof(value));
            }
        }

        public object this[string columnName]
        {
            get => this[IndexOf(columnName)];
            set => this[IndexOf(columnName)] = value;
        }

        private int IndexOf(string columnName)
        {
            if (!Columns.TryGetIndex(columnName, out var index))
            {
                throw new ERPException("Column '" + columnName + "' does not exist");
            }

            return index;
        }

        private void EnsureValues()
        {
            if (this.values.Length < Columns.Count)
            {
                Array.Resize(ref this.values, Columns.Count);
            }
        }

        /// <summary>
        /// The name an XML data element has for an ABAP name: slashes of namespaces become _-.
        /// </summary>
        internal static string GetXmldataName(string name) => XmlConvert.EncodeLocalName((name ?? string.Empty).Replace("/", "_-"));

        internal static string FromXmldataName(string xmlName) => XmlConvert.DecodeName(xmlName).Replace("_-", "/");

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            for (int i = 0; i < Columns.Count; i++)
            {
                builder.Append(Convert.ToString(this[i], CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        #region IRfcSerializable

        void IRfcSerializable.Write(RfcWriter rfcWriter)
        {
            unsafe
            {
                var start = rfcWriter.Buffer;
                for (int i = 0; i < Columns.Count; i++)
                {
                    rfcWriter.Buffer = start + Columns[i].Offset;
                    ((IRfcSerializable)this).Write(rfcWriter, i);
                }

                rfcWriter.Buffer = start + Columns.RowLength;
            }
        }

        void IRfcSerializable.Write(RfcWriter rfcWriter, int position)
        {
            var column = Columns[position];
            if (this[position] is IRfcSerializable nested)
            {
                nested.Write(rfcWriter);
            }
            else
            {
                rfcWriter.Write(this[position], column.Length, column.Decimals, column.Type);
            }
        }

        void IRfcSerializable.Read(RfcReader rfcReader)
        {
            unsafe
            {
                var start = rfcReader.Buffer;
                for (int i = 0; i < Columns.Count; i++)
                {
                    rfcReader.Buffer = start + Columns[i].Offset;
                    ((IRfcSerializable)this).Read(rfcReader, i);
                }

                rfcReader.Buffer = start + Columns.RowLength;
            }
        }

        void IRfcSerializable.Read(RfcReader rfcReader, int position)
        {
            var column = Columns[position];
            if (this[position] is IRfcSerializable nested)
            {
                nested.Read(rfcReader);
            }
            else
            {
                this[position] = rfcReader.Read(column.Length, column.Decimals, column.Type);
            }
        }

        #endregion

        #region IXmlValue

        void IXmlValue.Write(XmlWriter writer)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i];
                writer.WriteStartElement(GetXmldataName(column.Name));
                if (this[i] is IXmlValue nested)
                {
                    nested.Write(writer);
                }
                else
                {
                    writer.WriteString(XmlHelper.ScalarToXmlPersist(this[i], column.Type));
                }

                writer.WriteFullEndElement();
            }
        }

        /// <summary>
        /// Reads the field elements up to the end of the enclosing element; unknown fields are skipped.
        /// </summary>
        void IXmlValue.Read(SlimXmlReader reader)
        {
            while (reader.IsStartElement)
            {
                if (!Columns.TryGetIndex(FromXmldataName(reader.Name), out var index))
                {
                    reader.Skip();
                    continue;
                }

                if (this[index] is IXmlValue nested)
                {
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                        continue;
                    }

                    reader.Read();
                    nested.Read(reader);
                    reader.ReadEndElement();
                }
                else
                {
                    this[index] = XmlHelper.XmlPersistToScalar(reader.ReadElementText(), Columns[index].Type);
                }
            }
        }

        #endregion

        #region IXmlPersist

        void IXmlPersist.Write(XmlWriter writer)
        {
            writer.WriteStartElement("item");
            for (int i = 0; i < Columns.Count; i++)
            {
                var column = Columns[i];
                writer.WriteStartElement(XmlHelper.OriginalNameToXmlName(column.Name));
                if (this[i] is IXmlPersist nested)
                {
                    nested.Write(writer);
                }
                else
                {
                    writer.WriteString(XmlHelper.ScalarToXmlPersist(this[i], column.Type));
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        void IXmlPersist.Read(XmlReader reader)
        {
            if (!reader.IsStartElement("item"))
            {
                return;
            }

            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            reader.ReadStartElement();
            while (reader.IsStartElement())
            {
                if (!Columns.TryGetIndex(XmlHelper.XmlNameToOriginalName(reader.Name), out var index))
                {
                    reader.Skip();
                    continue;
                }

                if (this[index] is IXmlPersist nested)
                {
                    if (reader.IsEmptyElement)
                    {
                        reader.ReadStartElement();
                        continue;
                    }

                    reader.ReadStartElement();
                    nested.Read(reader);
                    reader.ReadEndElement();
                }
                else
                {
                    this[index] = XmlHelper.XmlPersistToScalar(reader.ReadElementContentAsString(), Columns[index].Type);
                }
            }

            reader.ReadEndElement();
        }

        #endregion
    }
}
