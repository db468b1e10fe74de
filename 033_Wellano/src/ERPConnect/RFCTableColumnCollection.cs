namespace ERPConnect
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using Wellano.Common;

    /// <summary>
    /// Represents a table's structure or a collection of columns.
    /// </summary>
    public sealed class RFCTableColumnCollection : IList<RFCTableColumn>, IXmlPersist
    {
        private readonly NamedList<RFCTableColumn> columns = new NamedList<RFCTableColumn>();
        private string abapStructureName = string.Empty;
        private int alignment = 1;

        /// <summary>
        /// Creates a structure description for a SAP BAPI/function module table (see class <see cref="RFCTable" />).
        /// </summary>
        public RFCTableColumnCollection()
        {
        }

        /// <summary>
        /// Gets or sets the name of the ABAP database table or structure associated with this column collection.
        /// </summary>
        /// <remarks>
        /// Most encoders/decoders ignore this setting.
        /// </remarks>
        /// <value>
        /// The current AbapStructureName value.
        /// </value>
        public string ABAPStructureName
        {
            get => this.abapStructureName;

            // Null becomes empty; other values are trimmed and upper-cased. Read and Retrieve
            // assign the field directly and skip this normalisation.
            set => this.abapStructureName = value == null ? string.Empty : value.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Gets a list of structures included by this structure.
        /// </summary>
        public IList<IncludeStructure> Includes { get; private set; } = new List<IncludeStructure>();

        /// <summary>
        /// Gets or sets size required to hold all fields.
        /// </summary>
        /// <value>
        /// The length of this structure in bytes.
        /// </value>
        public int RowLength { get; set; }

        /// <summary>
        /// End of the last column without trailing alignment padding, assuming the last column ends
        /// furthest. For INT at 0 and a 2-byte CHAR at 4 it gives 6, while Align sets RowLength to
        /// 8.
        /// </summary>
        internal int UnpaddedRowLength
        {
            get
            {
                int count = Count;
                if (count == 0)
                {
                    return 0;
                }

                var lastColumn = this[count - 1];
                return checked(lastColumn.Offset + lastColumn.Length);
            }
        }

        /// <summary>
        /// Gets the number of columns in the collection.
        /// </summary>
        public int Count => this.columns.Count;

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<RFCTableColumn> GetEnumerator()
        {
            return this.columns.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Implementation of ICollection<RFCTableColumn>

        /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1" /> to an
        /// <see cref="T:System.Array" />, starting at a particular <see cref="T:System.Array" /> index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional <see cref="T:System.Array" /> that is the destination of the elements copied from
        /// <see cref="T:System.Collections.Generic.ICollection`1" />. The <see cref="T:System.Array" /> must have
        /// zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
        public void CopyTo(RFCTableColumn[] array, int arrayIndex)
        {
            this.columns.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />;
        /// otherwise, false.
        /// </returns>
        public bool Contains(RFCTableColumn item)
        {
            return this.columns.Contains(item);
        }

        /// <summary>
        /// Determines whether the collection contains a column with the specified name.
        /// </summary>
        /// <param name="columnName">Name of the column (not case-sensitive).</param>
        /// <returns>true if a column with the specified name exists; otherwise, false.</returns>
        public bool Contains(string columnName)
        {
            return this.columns.TryGetIndex(columnName, out _);
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </summary>
        /// <value>
        /// Value: Always <c>false</c>
        /// </value>
        /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.
        /// </returns>
        bool ICollection<RFCTableColumn>.IsReadOnly => false;

        #endregion

        #region Implementation of IList<RFCTableColumn>

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1" />.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1" />.</param>
        /// <returns>
        /// The index of <paramref name="item" /> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(RFCTableColumn item)
        {
            return this.columns.IndexOf(item);
        }

        internal bool TryGetIndex(string columnName, out int index)
        {
            return this.columns.TryGetIndex(columnName, out index);
        }

        /// <summary>
        /// Converts a column name to its corresponding index.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The index of the column with the specified name.</returns>
        internal int NameToIndex(string columnName)
        {
            return this.columns.NameToIndex(columnName);
        }

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        /// <param name="index">Zero-based index of the column in the collection.</param>
        /// <value>
        /// The item at the requested index.
        /// </value>
        /// <returns>The element at the specified index.</returns>
        public RFCTableColumn this[int index]
        {
            get => this.columns[index];

            set => this.columns[index] = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="RFCTableColumn" /> with the specified column name.
        /// </summary>
        /// <param name="columnName">Name of the column (not case-sensitive).</param>
        /// <value>
        /// The column with the specified name.
        /// </value>
        public RFCTableColumn this[string columnName]
        {
            get => this.columns[columnName];

            set => this.columns[columnName] = value;
        }

        /// <summary>
        /// Adds the specified new column.
        /// </summary>
        /// <param name="newColumn">The column to add.</param>
        public void Add(RFCTableColumn newColumn)
        {
            this.columns.Add(newColumn);
        }

        /// <summary>
        /// Creates a new table column and adds it to the collection.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="length">The column length (in bytes/chars).</param>
        /// <param name="decimals">The column's decimals (currently mostly ignored by ERPConnect).</param>
        /// <param name="type">The column type.</param>
        /// <param name="offset">The column start position (in bytes/chars) relative to the start of the row.</param>
        public void Add(string name, int length, int decimals, RFCTYPE type, int offset)
        {
            this.Add(new RFCTableColumn(name, length, decimals, type, offset));
        }

        /// <summary>
        /// Creates a new table column and adds it to the collection. The start position will start directly after the
        /// last colums.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="length">The column length (in bytes/chars).</param>
        /// <param name="decimals">The column's decimals (currently mostly ignored by ERPConnect).</param>
        /// <param name="type">The column type.</param>
        public void Add(string name, int length, int decimals, RFCTYPE type)
        {
            this.Add(new RFCTableColumn(name, length, decimals, type));
        }

        /// <summary>
        /// Creates a new table column and adds it to the collection.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="length">The column length (in bytes/chars).</param>
        /// <param name="type">The column type.</param>
        public void Add(string name, int length, RFCTYPE type)
        {
            this.Add(new RFCTableColumn(name, length, type));
        }

        /// <summary>
        /// Inserts the specified item to the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item" /> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1" />.</param>
        public void Insert(int index, RFCTableColumn item)
        {
            this.columns.Insert(index, item);
        }

        /// <summary>
        /// Removes the column at the specified index.
        /// </summary>
        /// <param name="index">The zero-base index of the item to be removed.</param>
        public void RemoveAt(int index)
        {
            this.columns.RemoveAt(index);
        }

        /// <summary>
        /// Removes the column with the specified name.
        /// </summary>
        /// <param name="columnName">Name of the column (not case-sensitive).</param>
        public void RemoveAt(string columnName)
        {
            this.columns.RemoveAt(columnName);
        }

        /// <summary>
        /// Removes the specified column.
        /// </summary>
        /// <param name="item">The columns to remove.</param>
        /// <returns>Value: Always <c>true</c></returns>
        public bool Remove(RFCTableColumn item)
        {
            return this.columns.Remove(item);
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void Clear()
        {
            this.columns.Clear();
        }

        #endregion

        /// <summary>
        /// Determines whether this structure contains XML or STRING (recursively).
        /// </summary>
        /// <returns>
        /// true if this structure contains XML or STRING (recursively); otherwise, false.
        /// </returns>
        internal bool HasXmlColumn()
        {
            // Walks nested structures recursively and returns true as soon as any ITAB, STRING or
            // XSTRING column is found at any depth.
            var columnCount = this.columns.Count;
            for (int i = 0; i < columnCount; i++)
            {
                switch (this.columns[i].Type)
                {
                    case RFCTYPE.ITAB:
                    case RFCTYPE.STRING:
                    case RFCTYPE.XSTRING:
                        return true;
                }

                var subColumns = this.columns[i].NestedColumns;
                if (subColumns != null && subColumns.HasXmlColumn())
                {
                    return true;
                }
            }

            return false;
        }

        #region IXmlPersist Members

        /// <summary>
        /// Writes the specified <see cref="XmlWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter" /> to write to.</param>
        void IXmlPersist.Write(XmlWriter writer)
        {
            writer.WriteStartElement("Structure");
            // FixedLength carries RowLength; Read parses it back with the invariant culture.
            writer.WriteAttributeString("FixedLength", this.RowLength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ABAPStructureName", this.abapStructureName);

            foreach (IXmlPersist column in this)
            {
                column.Write(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the specified <see cref="XmlReader" />.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader" /> to read from.</param>
        void IXmlPersist.Read(XmlReader reader)
        {
            // Leaves the reader untouched if it is not positioned on a Structure element.
            if (!reader.IsStartElement("Structure"))
            {
                return;
            }

            // FixedLength
            var length = reader.GetAttribute("FixedLength");
            // A missing or empty FixedLength keeps the current RowLength; a non-numeric one makes
            // int.Parse throw FormatException.
            if (!string.IsNullOrEmpty(length))
            {
                this.RowLength = int.Parse(length, CultureInfo.InvariantCulture);
            }

            // ABAPStructureName
            this.abapStructureName = reader.GetAttribute("ABAPStructureName") ?? string.Empty;
            // An empty element has no end tag, so ReadStartElement consumes it completely and
            // ReadEndElement must not be called.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            reader.ReadStartElement();

            // Columns are appended, so reading into a non-empty collection keeps the existing
            // ones. Every child element is read as a column.
            while (reader.IsStartElement())
            {
                RFCTableColumn column = new RFCTableColumn(string.Empty);
                ((IXmlPersist)column).Read(reader);
                this.Add(column);
            }

            reader.ReadEndElement();
        }

        #endregion

        #region Align

        /// <summary>
        /// Rounds offset up to the next multiple of size: 10 with size 4 gives 12, and 12 stays 12.
        /// size must not be zero.
        /// </summary>
        private static int AlignOffset(int offset, int size)
        {
            var misalign = offset % size;
            return misalign == 0 ? offset : checked(offset - misalign + size);
        }

        /// <summary>
        /// Returns the alignment in bytes.
        /// </summary>
        /// <remarks>
        /// http://help.sap.com/saphelp_nw73/helpdata/en/2d/490857175c11d4b3fb006094b9569d/frameset.htm
        /// </remarks>
        private static int GetAlignment(RFCTYPE rfcType, bool isUnicode)
        {
            // Character-like types align to 2 on Unicode systems because each character takes two
            // bytes. Any type not listed, STRUCTURE included, throws ERPException, so nested
            // structures must go through NestedColumns.
            switch (rfcType)
            {
                case RFCTYPE.BCD:
                    return 1;

                case RFCTYPE.BYTE:
                    return 1;

                case RFCTYPE.CHAR:
                case RFCTYPE.DATE:
                case RFCTYPE.NUM:
                case RFCTYPE.TIME:
                    return isUnicode ? 2 : 1;

                case RFCTYPE.FLOAT:
                    return 8;

                case RFCTYPE.INT:
                    return 4;

                case RFCTYPE.INT1:
                    return 1;

                case RFCTYPE.INT2:
                    return 2;

                case RFCTYPE.ITAB:
                    return 8;

                case RFCTYPE.STRING:
                    return 4;

                case RFCTYPE.XSTRING:
                    return 4;

                case RFCTYPE.INT8:
                    return 8;

                case RFCTYPE.UTCLONG:
                    return 8;

                case RFCTYPE.DECF16:
                    return 8;

                case RFCTYPE.DECF34:
                    return 16;
            }

            throw new ERPException("Unable to get structure alignment for RFCTYPE " + rfcType.ToString());
        }

        /// <summary>
        /// Alignment must be known for the whole tree before any offset is set, because a nested
        /// structure's start depends on its largest member.
        /// </summary>
        internal void Align(bool isUnicode)
        {
            this.CalcAlignment(isUnicode);
            this.Align(0, isUnicode);
        }

        private void CalcAlignment(bool isUnicode)
        {
            // Reset first so a repeated call does not keep a larger value from an earlier layout.
            this.alignment = 1;

            var includes = this.Includes;
            int includeCount = includes.Count;

            for (int i = 0; i < includeCount; i++)
            {
                includes[i].Alignment = 1;
            }

            int count = this.Count;
            for (int i = 0; i < count; i++)
            {
                int a;
                if (this[i].NestedColumns == null)
                {
                    // Primitive type
                    a = GetAlignment(this[i].Type, isUnicode);
                }
                else
                {
                    // Nested structure
                    this[i].NestedColumns.CalcAlignment(isUnicode);
                    // A nested structure counts with the largest alignment among its own members.
                    a = this[i].NestedColumns.alignment;
                }

                if (a > this.alignment)
                {
                    this.alignment = a;
                }

                // An include's alignment is the largest among the columns from FirstElementIndex
                // to LastElementIndex, both inclusive.
                for (int k = 0; k < includeCount; k++)
                {
                    if (i >= includes[k].FirstElementIndex && i <= includes[k].LastElementIndex && a > includes[k].Alignment)
                    {
                        includes[k].Alignment = a;
                    }
                }
            }
        }

        private void Align(int initialOffset, bool isUnicode)
        {
            // A nested structure starts on a multiple of its own alignment, which may add padding
            // after the preceding column.
            initialOffset = AlignOffset(initialOffset, this.alignment);

            int offset = initialOffset;

            int count = this.Count;
            for (int i = 0; i < count; i++)
            {
                var includes = this.Includes;
                int includeCount = includes.Count;
                for (int l = 0; l < includeCount; l++)
                {
                    // Padding before an include comes first, then the member's own alignment.
                    if (i == includes[l].FirstElementIndex)
                    {
                        offset = AlignOffset(offset, includes[l].Alignment);
                        break;
                    }
                }

                var subColumns = this[i].NestedColumns;
                if (subColumns == null)
                {
                    // Primitive type
                    int alignment = GetAlignment(this[i].Type, isUnicode);
                    offset = AlignOffset(offset, alignment);
                }
                else
                {
                    // Nested structure
                    subColumns.Align(offset, isUnicode);
                    // The nested layout has already aligned its start, so the column takes the
                    // offset of its first member, which requires at least one nested column. Its
                    // length becomes the nested RowLength, trailing padding included.
                    offset = subColumns[0].Offset;
                    this[i].Length = subColumns.RowLength;
                }

                this[i].Offset = offset;
                offset += this[i].Length;

                // After an include's last column the offset is padded to the include's alignment.
                for (int l = 0; l < includeCount; l++)
                {
                    if (i == includes[l].LastElementIndex)
                    {
                        offset = AlignOffset(offset, includes[l].Alignment);
                        break;
                    }
                }
            }

            // Row length includes trailing padding to the structure alignment and is measured from
            // the aligned start. Unicode example: INT (4 bytes) at 0 and a one-character CHAR (2
            // bytes) at 4 end at 6, which pads to 8.
            this.RowLength = AlignOffset(offset, this.alignment) - initialOffset;
        }

        #endregion

        #region ExidToRfcType

        /// <summary>
        /// Maps a one-character ABAP type ID. Matching is case-sensitive, so 'P' and 'p' map to
        /// different types.
        /// </summary>
        internal static RFCTYPE ExidToRfcType(string exid)
        {
            if (exid == null)
            {
                throw new System.ArgumentNullException("exid");
            }

            // An empty ID marks a structure.
            if (exid.Length == 0)
            {
                return RFCTYPE.STRUCTURE;
            }

            if (1 != exid.Length)
            {
                throw new ArgumentException("EXID " + exid + " has invalid length");
            }

            switch (exid[0])
            {
                case 'b':
                    return RFCTYPE.INT1;

                case 's':
                    return RFCTYPE.INT2;

                case 'I':
                    return RFCTYPE.INT;

                case 'P':
                    return RFCTYPE.BCD;

                case 'a':
                    return RFCTYPE.DECF16;

                case 'e':
                    return RFCTYPE.DECF34;

                case 'F':
                    return RFCTYPE.FLOAT;

                case 'C':
                    return RFCTYPE.CHAR;

                case 'g':
                    return RFCTYPE.STRING;

                case 'N':
                    return RFCTYPE.NUM;

                case 'D':
                    return RFCTYPE.DATE;

                case 'T':
                    return RFCTYPE.TIME;

                case 'p':
                    return RFCTYPE.UTCLONG;

                case 'X':
                    return RFCTYPE.BYTE;

                case 'y':
                    return RFCTYPE.XSTRING;

                case 'u':
                case 'v':
                    return RFCTYPE.STRUCTURE;

                case 'h':
                    return RFCTYPE.ITAB;

                case '8':
                    return RFCTYPE.INT8;
            }

            // Any other single character falls back to BYTE instead of failing.
            return RFCTYPE.BYTE;
        }
        #endregion

        /// <summary>
        /// Consumes consecutive rows of a flat name table starting at rowIndex and returns the
        /// index of the first row not consumed. Fields of a nested structure follow its own row;
        /// maxOffset is the parent's end offset, and 0 means no bound.
        /// </summary>
        private int AddFromNameTab(IList<X031L> nameTab, int rowIndex, int maxOffset, IR3Connection connection)
        {
            while (rowIndex < nameTab.Count)
            {
                X031L aRow = nameTab[rowIndex];

                // A row ending past the parent structure belongs to an outer level, so the nested
                // call stops here and the caller resumes at this row.
                if (maxOffset > 0 && checked(aRow.Offset + aRow.DbFieldLength) > maxOffset)
                {
                    break;
                }

                // Zero-length rows add no column. With a RollName they are recorded as an include
                // starting at the existing column with the same offset; if no such column exists,
                // nothing is recorded.
                if (0 == aRow.DbFieldLength)
                {
                    if (!string.IsNullOrEmpty(aRow.RollName))
                    {
                        var columnCount = this.Count;
                        var includeList = this.Includes;
                        for (int i = 0; i < columnCount; ++i)
                        {
                            if (this[i].Offset == aRow.Offset)
                            {
                                includeList.Add(new IncludeStructure(i, aRow.RollName));
                                break;
                            }
                        }
                    }

                    ++rowIndex;
                    continue;
                }

                RFCTYPE type;
                // Only ERPException is wrapped with the table and field name; the
                // ArgumentException that ExidToRfcType throws for long IDs propagates unchanged.
                try
                {
                    type = ExidToRfcType(aRow.AbapDataType);
                }
                catch (ERPException ex)
                {
                    throw new ERPException("Metadata parsing error at " + aRow.TableName + "['" + aRow.FieldName.Trim() + "']: " + ex.Message);
                }

                var column = aRow.CreateTableColumn();

                // A structure row at offset 10 with length 20 gives maxOffset 30, so its fields
                // are read until a row ends beyond byte 30.
                if (type == RFCTYPE.STRUCTURE)
                {
                    RFCTableColumnCollection substructure = new RFCTableColumnCollection();
                    substructure.abapStructureName = aRow.RollName;
                    substructure.RowLength = aRow.DbFieldLength;
                    rowIndex = checked(substructure.AddFromNameTab(nameTab, checked(rowIndex + 1), checked(aRow.Offset + aRow.DbFieldLength), connection));
                    column.NestedColumns = substructure;
                }
                else if (type == RFCTYPE.ITAB)
                {
                    // An ITAB row has no inline fields. Its line type is fetched with a separate
                    // RFC_GET_NAMETAB round trip, and only this row is consumed.
                    column.NestedColumns = Retrieve(aRow.RollName, connection);
                    ++rowIndex;
                }
                else
                {
                    // Unnamed columns get the type name, for example INT, so they can still be
                    // looked up by name.
                    if (string.IsNullOrEmpty(column.Name))
                    {
                        column.Name = type.ToString();
                    }

                    ++rowIndex;
                }

                this.Add(column);
            }

            return rowIndex;
        }

        #region Retrieve

        /// <summary>
        /// Retrieves the specified table from SAP and stores it as <see cref="RFCTableColumnCollection"/>.
        /// </summary>
        /// <param name="tabName">Name of the table/structure/view/data element/domain.</param>
        /// <param name="rfcGetNameTab">RFC_GET_NAMETAB wrapper instance</param>
        /// <param name="nameTabType">Type of the name tab.</param>
        /// <returns>The requested structure description.</returns>
        private static RFCTableColumnCollection Retrieve(string tabName, RfcGetNameTabWrapper rfcGetNameTab, out NameTabContentType nameTabType)
        {
            // Execute performs the remote call. The recursive call below reuses the same wrapper
            // and sets TableName again.
            rfcGetNameTab.TableName = tabName;
            rfcGetNameTab.Execute();

            IList<X031L> aRFC_NAMETAB = rfcGetNameTab.NameTab;
            X030L header = rfcGetNameTab.Header;
            RFCTableColumnCollection retVal = new RFCTableColumnCollection();
            retVal.abapStructureName = tabName;
            retVal.RowLength = header.RowLength;

            // Transparent tables and tables without database representation or views are both
            // parsed directly as flat field lists.
            switch (header.TabType)
            {
                case SapTableType.TransparentTable:
                    nameTabType = NameTabContentType.DatabaseTable;
                    break;
                case SapTableType.TableWithoutDbRepresentationViews:
                    nameTabType = NameTabContentType.DatabaseTable;
                    break;
                default:
                    nameTabType = NameTabContentType.Unknown;
                    break;
            }

            switch (nameTabType)
            {
                case NameTabContentType.DatabaseTable:
                    retVal.AddFromNameTab(aRFC_NAMETAB, 0, 0, rfcGetNameTab.Connection);
                    break;

                default:
                    // No reference table means a built-in type. Last requires at least one column
                    // to have been added, otherwise LINQ throws InvalidOperationException.
                    if (string.IsNullOrEmpty(header.ReferenceTableName))
                    {
                        nameTabType = NameTabContentType.Builtin;
                        retVal.AddFromNameTab(aRFC_NAMETAB, 0, 0, rfcGetNameTab.Connection);
                        retVal.Last().IsNonStructureLineType = true;
                    }

                    /*
                    The second query is required for data element results only (when both conditions below are true), since
                    data elements contain no information about their type/length other than their domain: */
                    else if (aRFC_NAMETAB.Count == 1 && aRFC_NAMETAB[0].FieldOutputLength > 0)
                    {
                        nameTabType = NameTabContentType.LineTypeDataElement;
                        retVal.Add(aRFC_NAMETAB[0].CreateTableColumn());
                        retVal.Last().IsNonStructureLineType = true;
                    }

                    // Otherwise we're looking at either a structure or a complex data element
                    break;
            }

            // Result for either a structure (unknown) or a complex data element (need further investigation)
            if (nameTabType == NameTabContentType.Unknown)
            {
                // Resolves the reference recursively; the chain ends only when a level resolves to
                // something other than Unknown.
                var lineTypeFields = Retrieve(header.ReferenceTableName, rfcGetNameTab, out var nestedNameTabType);

                switch (nestedNameTabType)
                {
                    // A structure or table line type replaces retVal entirely, including its
                    // RowLength and ABAPStructureName.
                    case NameTabContentType.StructureOrView:
                    case NameTabContentType.DatabaseTable:
                        nameTabType = NameTabContentType.LineTypeStructure;
                        retVal = lineTypeFields;
                        break;

                    // Any other line type is wrapped as one ITAB column named after the reference,
                    // with the outer RowLength as its length.
                    case NameTabContentType.Builtin:
                    case NameTabContentType.LineTypeDataElement:
                    case NameTabContentType.LineTypeStructure:
                    case NameTabContentType.LineTypeTable:
                        nameTabType = NameTabContentType.LineTypeTable;
                        RFCTableColumn tableColumn =
                            new RFCTableColumn(header.ReferenceTableName, retVal.RowLength, RFCTYPE.ITAB);
                        tableColumn.NestedColumns = lineTypeFields;
                        tableColumn.IsNonStructureLineType = true;
                        retVal.Add(tableColumn);
                        break;

                    default:
                        throw new ArgumentException(string.Format("Unexpected child table type '{0}'", nestedNameTabType), "nestedNameTabType");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Each call creates its own wrapper, and the resolved content type is discarded.
        /// </summary>
        internal static RFCTableColumnCollection Retrieve(string tabName, IR3Connection connection)
        {
            NameTabContentType dummyNameTabType;
            return Retrieve(tabName, new RfcGetNameTabWrapper(connection), out dummyNameTabType);
        }

        #endregion

        /// <summary>
        /// Classification of a name-table result; only Retrieve uses it.
        /// </summary>
        private enum NameTabContentType
        {
            Unknown = 0,
            StructureOrView = 1,
            DatabaseTable = 2,
            Builtin = 3,
            LineTypeDataElement = 4,
            LineTypeStructure = 5,
            LineTypeTable = 6
        }
    }
}
