namespace ERPConnect
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Xml;
    using Wellano.Common;

    /// <summary>
    /// The rows of a table; each row is an <see cref="RFCStructure"/> of the table's columns.
    /// </summary>
    public sealed class RFCStructureCollection : IList<RFCStructure>
    {
        private readonly List<RFCStructure> rows = new List<RFCStructure>();
        private readonly RFCTable table;

        internal RFCStructureCollection(RFCTable table)
        {
            this.table = table;
        }

        public int Count => this.rows.Count;

        bool ICollection<RFCStructure>.IsReadOnly => false;

        public RFCStructure this[int index]
        {
            get => this.rows[index];
            set => this.rows[index] = value;
        }

        public object this[int row, string columnName]
        {
            get => this.rows[row][columnName];
            set => this.rows[row][columnName] = value;
        }

        public object this[int row, int column]
        {
            get => this.rows[row][column];
            set => this.rows[row][column] = value;
        }

        /// <summary>
        /// Appends an empty row and returns it.
        /// </summary>
        public RFCStructure Add()
        {
            var row = new RFCStructure(this.table.Columns) { Table = this.table };
            this.rows.Add(row);
            return row;
        }

        public void Add(RFCStructure item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.Table = this.table;
            this.rows.Add(item);
        }

        public void Insert(int index, RFCStructure item)
        {
            item.Table = this.table;
            this.rows.Insert(index, item);
        }

        public void Clear() => this.rows.Clear();

        public bool Contains(RFCStructure item) => this.rows.Contains(item);

        public void CopyTo(RFCStructure[] array, int arrayIndex) => this.rows.CopyTo(array, arrayIndex);

        public int IndexOf(RFCStructure item) => this.rows.IndexOf(item);

        public bool Remove(RFCStructure item) => this.rows.Remove(item);

        public void RemoveAt(int index) => this.rows.RemoveAt(index);

        public IEnumerator<RFCStructure> GetEnumerator() => this.rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A table parameter of a function module: its name, columns and rows.
    /// </summary>
    public sealed class RFCTable : IHasName, IRfcSerializable, IXmlValue, IXmlPersist
    {
        private string name = string.Empty;

        public RFCTable()
            : this(string.Empty, new RFCTableColumnCollection())
        {
        }

        public RFCTable(string name)
            : this(name, new RFCTableColumnCollection())
        {
        }

        public RFCTable(string name, RFCTableColumnCollection columns)
        {
            Name = name;
            Columns = columns ?? throw new ArgumentNullException(nameof(columns));
            Rows = new RFCStructureCollection(this);
        }

        public string Name
        {
            get => this.name;
            set => this.name = value == null ? string.Empty : value.Trim().ToUpperInvariant();
        }

        public RFCTableColumnCollection Columns { get; }

        public RFCStructureCollection Rows { get; }

        public int RowCount => Rows.Count;

        public object this[int row, string columnName]
        {
            get => Rows[row][columnName];
            set => Rows[row][columnName] = value;
        }

        public object this[int row, int column]
        {
            get => Rows[row][column];
            set => Rows[row][column] = value;
        }

        public object Tag { get; set; }

        /// <summary>
        /// Appends an empty row and returns it.
        /// </summary>
        public RFCStructure AddRow() => Rows.Add();

        /// <summary>
        /// Removes all rows, keeping the columns.
        /// </summary>
        public void NewRows() => Rows.Clear();

        /// <summary>
        /// Removes all rows, keeping the columns.
        /// </summary>
        public void Clear() => Rows.Clear();

        /// <summary>
        /// The rows as a <see cref="DataTable"/> with one column for each table column, typed after the
        /// values' .NET types.
        /// </summary>
        public DataTable ToADOTable()
        {
            var result = new DataTable(Name);
            foreach (var column in Columns)
            {
                var type = column.Type switch
                {
                    RFCTYPE.BCD => typeof(decimal),
                    RFCTYPE.FLOAT => typeof(double),
                    RFCTYPE.INT => typeof(int),
                    RFCTYPE.INT2 => typeof(short),
                    RFCTYPE.INT1 => typeof(byte),
                    RFCTYPE.INT8 => typeof(long),
                    RFCTYPE.BYTE or RFCTYPE.XSTRING or RFCTYPE.DECF16 or RFCTYPE.DECF34 => typeof(byte[]),
                    RFCTYPE.UTCLONG => typeof(AbapTimestamp),
                    RFCTYPE.STRUCTURE => typeof(RFCStructure),
                    RFCTYPE.ITAB => typeof(RFCTable),
                    _ => typeof(string),
                };
                result.Columns.Add(column.Name, type);
            }

            foreach (var row in Rows)
            {
                var values = new object[Columns.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = row[i];
                }

                result.Rows.Add(values);
            }

            return result;
        }

        /// <summary>
        /// A table parameter from a row of RFC_GET_FUNCTION_INTERFACE's PARAMS table, with the columns of its
        /// line type read from the dictionary.
        /// </summary>
        internal static RFCTable CreateFromDataDictionary(RFCStructure parameterRow, IR3Connection connection)
        {
            var tableName = (string)parameterRow["PARAMETER"];
            var structureName = (string)parameterRow["TABNAME"];
            var columns = RFCTableColumnCollection.Retrieve(structureName, connection);
            return new RFCTable(tableName, columns);
        }

        public override string ToString() => Name;

        #region IRfcSerializable

        void IRfcSerializable.Write(RfcWriter rfcWriter)
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                ((IRfcSerializable)this).Write(rfcWriter, i);
            }
        }

        /// <summary>Writes the row at <paramref name="position"/>.</summary>
        void IRfcSerializable.Write(RfcWriter rfcWriter, int position) => ((IRfcSerializable)Rows[position]).Write(rfcWriter);

        void IRfcSerializable.Read(RfcReader rfcReader)
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                ((IRfcSerializable)this).Read(rfcReader, i);
            }
        }

        /// <summary>Reads the row at <paramref name="position"/>, appending empty rows up to it.</summary>
        void IRfcSerializable.Read(RfcReader rfcReader, int position)
        {
            while (Rows.Count <= position)
            {
                Rows.Add();
            }

            ((IRfcSerializable)Rows[position]).Read(rfcReader);
        }

        #endregion

        #region IXmlValue

        void IXmlValue.Write(XmlWriter writer)
        {
            foreach (var row in Rows)
            {
                writer.WriteStartElement("item");
                ((IXmlValue)row).Write(writer);
                writer.WriteFullEndElement();
            }
        }

        void IXmlValue.Read(SlimXmlReader reader)
        {
            Rows.Clear();
            while (reader.IsStartElement)
            {
                var row = Rows.Add();
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    continue;
                }

                reader.Read();
                ((IXmlValue)row).Read(reader);
                reader.ReadEndElement();
            }
        }

        #endregion

        #region IXmlPersist

        void IXmlPersist.Write(XmlWriter writer)
        {
            foreach (var row in Rows)
            {
                ((IXmlPersist)row).Write(writer);
            }
        }

        void IXmlPersist.Read(XmlReader reader)
        {
            Rows.Clear();
            while (reader.IsStartElement("item"))
            {
                ((IXmlPersist)Rows.Add()).Read(reader);
            }
        }

        #endregion
    }

    /// <summary>
    /// The table parameters of a function, found by name.
    /// </summary>
    public sealed class RFCTableCollection : IList<RFCTable>, IXmlPersist
    {
        private readonly NamedList<RFCTable> tables = new NamedList<RFCTable>();

        public int Count => this.tables.Count;

        bool ICollection<RFCTable>.IsReadOnly => false;

        public RFCTable this[int index]
        {
            get => this.tables[index];
            set => this.tables[index] = value;
        }

        public RFCTable this[string name]
        {
            get => this.tables[name];
            set => this.tables[name] = value;
        }

        public void Add(RFCTable table) => this.tables.Add(table);

        public RFCTable Add(string name, RFCTableColumnCollection columns)
        {
            var table = new RFCTable(name, columns);
            Add(table);
            return table;
        }

        public bool Contains(string name) => this.tables.TryGetIndex(name, out _);

        public bool TryGetValue(string name, out RFCTable table)
        {
            if (this.tables.TryGetIndex(name, out var index))
            {
                table = this.tables[index];
                return true;
            }

            table = null;
            return false;
        }

        public void Insert(int index, RFCTable item) => this.tables.Insert(index, item);

        public void Clear() => this.tables.Clear();

        public bool Contains(RFCTable item) => this.tables.Contains(item);

        public void CopyTo(RFCTable[] array, int arrayIndex) => this.tables.CopyTo(array, arrayIndex);

        public int IndexOf(RFCTable item) => this.tables.IndexOf(item);

        public bool Remove(RFCTable item) => this.tables.Remove(item);

        public void RemoveAt(int index) => this.tables.RemoveAt(index);

        public IEnumerator<RFCTable> GetEnumerator() => this.tables.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void Align(bool isUnicode)
        {
            foreach (var table in this.tables)
            {
                table.Columns.Align(isUnicode);
            }
        }

        void IXmlPersist.Write(XmlWriter writer)
        {
            foreach (var table in this.tables)
            {
                writer.WriteStartElement(XmlHelper.OriginalNameToXmlName(table.Name));
                ((IXmlPersist)table.Columns).Write(writer);
                ((IXmlPersist)table).Write(writer);
                writer.WriteEndElement();
            }
        }

        void IXmlPersist.Read(XmlReader reader)
        {
            while (reader.IsStartElement())
            {
                var table = new RFCTable(XmlHelper.XmlNameToOriginalName(reader.Name));
                if (reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    Add(table);
                    continue;
                }

                reader.ReadStartElement();
                ((IXmlPersist)table.Columns).Read(reader);
                ((IXmlPersist)table).Read(reader);
                reader.ReadEndElement();
                Add(table);
            }
        }
    }
}
