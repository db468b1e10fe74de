using System.Text;
using Wellano.Common;

namespace ERPConnect
{
    /// <summary>
    /// Represents the RFC parameter.
    /// </summary>
    public sealed class RFCParameter : IHasName, IRfcSerializable, IXmlValue, IXmlPersist
    {
        /// <summary>
        /// Settings for the XML data form: UTF-8 without a byte order mark and no XML declaration,
        /// so the output is a bare element.
        /// </summary>
        private static readonly System.Xml.XmlWriterSettings xmldataSettings = new System.Xml.XmlWriterSettings
        {
            Encoding = Wellano.Common.Encoding.Utf8NoPreamble.Instance,
            OmitXmlDeclaration = true
        };

        private string name = string.Empty;
        private int decimals;
        private object paramValue;
        private string ddicFieldType = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RFCParameter" /> class.
        /// </summary>
        /// <param name="name">New name of the parameter. (<see cref="Name" />)</param>
        /// <param name="type">New type of the parameter (<see cref="Type" />)</param>
        /// <param name="length">New length of the parameter (<see cref="Length" />)</param>
        /// <param name="decimals">New <see cref="Decimals" /> of the parameter</param>
        /// <param name="paramValue">New value of the parameter (<see cref="ParamValue" />)</param>
        public RFCParameter(string name, RFCTYPE type, int length, int decimals, object paramValue)
        {
            Initialize(name, type, length, decimals, paramValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RFCParameter" /> class.
        /// The parameter value is automatically initialized with a value appropriate for the the type passed.
        /// (e.g. RFCTYPE.ITAB: <see cref="RFCTable" /> with <see cref="RFCTableColumn" />s and no rows)
        /// </summary>
        /// <param name="name">New name of the parameter. (<see cref="Name" />)</param>
        /// <param name="type">New type of the parameter (<see cref="Type" />)</param>
        /// <param name="length">New length of the parameter (<see cref="Length" />)</param>
        /// <param name="decimals">New <see cref="Decimals" /> of the parameter</param>
        public RFCParameter(string name, RFCTYPE type, int length, int decimals)
        {
            Initialize(name, type, length, decimals);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RFCParameter" /> class.
        /// </summary>
        /// <param name="name">New name of the parameter. (<see cref="Name" />)</param>
        /// <param name="type">New type of the parameter (<see cref="Type" />)</param>
        /// <param name="length">New length of the parameter (<see cref="Length" />)</param>
        public RFCParameter(string name, RFCTYPE type, int length)
        {
            Initialize(name, type, length);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RFCParameter" /> class.
        /// The length is automatically set to 1.
        /// </summary>
        /// <param name="name">New name of the parameter. (<see cref="Name" />)</param>
        /// <param name="type">New type of the parameter (<see cref="Type" />)</param>
        public RFCParameter(string name, RFCTYPE type)
        {
            Initialize(name, type);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RFCParameter" /> class.
        /// </summary>
        /// <param name="name">The parameter name</param>
        /// <param name="columns">The columns.</param>
        public RFCParameter(string name, RFCTableColumnCollection columns)
        {
            if (columns == null)
            {
                throw new System.ArgumentNullException(nameof(columns));
            }

            // Type is set before ParamValue because the setter validates the value against the
            // current Type. Length is taken from the columns' row length.
            Name = name;
            Type = RFCTYPE.STRUCTURE;
            Length = columns.RowLength;
            decimals = 0;
            ParamValue = new RFCStructure(columns);
        }

        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException(nameof(value));
                }

                // Trimmed and upper-cased in invariant culture, so " matnr " is stored as "MATNR".
                // Null is rejected rather than stored.
                name = value.Trim().ToUpperInvariant();
            }
        }

        /// <summary>
        /// Gets or sets the actual array containing the parameter value.
        /// For primitive sap types the array length equals the parameter <see cref="Length" />.
        /// </summary>
        /// <value>The parameter value.</value>
        public object ParamValue
        {
            get
            {
                return paramValue;
            }

            // Conversion depends on the current Type, so Type must be set before a value is
            // assigned. Null always throws.
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException(nameof(value));
                }

                bool validTypeOfValue = false;

                // A type with no case here, such as DECF16 or DECF34, leaves validTypeOfValue
                // false and is always rejected. SetValueInternal is the way to assign such values.
                switch (Type)
                {
                    case RFCTYPE.BCD:
                        // Numeric conversions parse strings with the current culture. "1,5" reads
                        // as 1.5 only where the comma is the decimal separator. A failed
                        // conversion throws from Convert, not as ERPException.
                        value = System.Convert.ToDecimal(value, System.Globalization.CultureInfo.CurrentCulture);
                        validTypeOfValue = true;
                        break;
                    case RFCTYPE.BYTE:
                        if (value is byte[])
                        {
                            validTypeOfValue = true;
                        }
                        else
                        {
                            // Anything other than a byte array is treated as a hexadecimal string.
                            value = value.ToString().ParseHexString();
                            validTypeOfValue = true;
                        }

                        break;
                    case RFCTYPE.CHAR:
                    case RFCTYPE.DATE:
                    case RFCTYPE.TIME:
                    case RFCTYPE.NUM:
                    case RFCTYPE.STRING:
                        // Character-like types get no conversion, so an int assigned to a CHAR
                        // parameter is rejected.
                        validTypeOfValue = value is string;
                        break;
                    case RFCTYPE.FLOAT:
                        value = System.Convert.ToDouble(value, System.Globalization.CultureInfo.CurrentCulture);
                        validTypeOfValue = true;
                        break;
                    case RFCTYPE.INT:
                        value = System.Convert.ToInt32(value, System.Globalization.CultureInfo.CurrentCulture);
                        validTypeOfValue = true;
                        break;
                    case RFCTYPE.INT1:
                        // INT1 maps to an unsigned byte, so only 0 to 255 fit; -1 throws
                        // OverflowException.
                        value = System.Convert.ToByte(value, System.Globalization.CultureInfo.CurrentCulture);
                        validTypeOfValue = true;
                        break;
                    case RFCTYPE.INT2:
                        value = System.Convert.ToInt16(value, System.Globalization.CultureInfo.CurrentCulture);
                        validTypeOfValue = true;
                        break;
                    case RFCTYPE.INT8:
                        value = System.Convert.ToInt64(value, System.Globalization.CultureInfo.CurrentCulture);
                        validTypeOfValue = true;
                        break;
                    case RFCTYPE.ITAB:
                        validTypeOfValue = value is RFCTable;
                        break;
                    case RFCTYPE.STRUCTURE:
                        validTypeOfValue = value is RFCStructure;
                        break;
                    case RFCTYPE.XSTRING:
                        validTypeOfValue = value is byte[];
                        break;
                    case RFCTYPE.UTCLONG:
                        validTypeOfValue = value is AbapTimestamp;
                        break;
                }

                if (validTypeOfValue)
                {
                    paramValue = value;
                    // Every accepted assignment marks the parameter as supplied again.
                    IsSupplied = true;
                }
                else
                {
                    throw new ERPException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, Messages.Pleasedonotassignavalueoftype_0_toaRFCparameteroftype_1, value.GetType().ToString(), Type.ToString()));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="RFCParameter" /> was supplied.
        /// </summary>
        public bool IsSupplied { get; set; } = true;

        /// <summary>
        /// Gets or sets the total number of decimals of the value.
        /// Included in the count are both digits before and after the decimal point.
        /// </summary>
        public int Decimals
        {
            get
            {
                return decimals;
            }

            set
            {
                // Zero is allowed; only negative counts are rejected.
                if (value < 0)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(value), "value must not be negative");
                }

                decimals = value;
            }
        }

        /// <summary>
        /// Gets or sets the length of the value in x chars.
        /// For most types it refers to the number of bytes.
        /// Characters in a <see cref="RFCTYPE.STRING" /> count as 2 or 4 bytes!
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the type of the ddic field.
        /// </summary>
        /// <value>The type of the ddic field.</value>
        public string DDICFieldType
        {
            get
            {
                return ddicFieldType;
            }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException(nameof(value));
                }

                // Upper-cased first, then trimmed.
                ddicFieldType = value.ToUpperInvariant().Trim();
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public RFCTYPE Type { get; set; }

        /// <summary>
        /// Tag of the RFCParameter.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Default lengths in bytes per type: INT 4, INT2 2, INT1 1, INT8 and UTCLONG 8, DECF16 8,
        /// DECF34 16, and FLOAT 8 with 16 decimals. All other types get 1.
        /// </summary>
        private void Initialize(string initialName, RFCTYPE initialType)
        {
            switch (initialType)
            {
                case RFCTYPE.INT:
                    Initialize(initialName, initialType, 4);
                    break;
                case RFCTYPE.FLOAT:
                    Initialize(initialName, initialType, 8, 16);
                    break;
                case RFCTYPE.INT2:
                    Initialize(initialName, initialType, 2);
                    break;
                case RFCTYPE.INT1:
                    Initialize(initialName, initialType, 1);
                    break;
                case RFCTYPE.INT8:
                case RFCTYPE.UTCLONG:
                    Initialize(initialName, initialType, 8);
                    break;
                case RFCTYPE.DECF16:
                    Initialize(initialName, initialType, 8);
                    break;
                case RFCTYPE.DECF34:
                    Initialize(initialName, initialType, 16);
                    break;
                default:
                    Initialize(initialName, initialType, 1);
                    break;
            }
        }

        private void Initialize(string initialName, RFCTYPE initialType, int initialLength)
        {
            Initialize(initialName, initialType, initialLength, 0);
        }

        /// <summary>
        /// Picks a zero value of the kind the ParamValue setter accepts for each type.
        /// </summary>
        private void Initialize(string initialName, RFCTYPE initialType, int initialLength, int initialDecimals)
        {
            switch (initialType)
            {
                case RFCTYPE.CHAR:
                case RFCTYPE.NUM:
                case RFCTYPE.STRING:
                // A type without its own case gets an empty string, which the setter accepts only
                // for CHAR, DATE, TIME, NUM and STRING.
                default:
                    Initialize(initialName, initialType, initialLength, initialDecimals, string.Empty);
                    break;
                case RFCTYPE.DATE:
                    // The DATE zero value is always eight digits and the TIME one six, whatever
                    // initialLength is.
                    Initialize(initialName, initialType, initialLength, initialDecimals, "00000000");
                    break;
                case RFCTYPE.TIME:
                    Initialize(initialName, initialType, initialLength, initialDecimals, "000000");
                    break;
                case RFCTYPE.BCD:
                    Initialize(initialName, initialType, initialLength, initialDecimals, 0m);
                    break;
                case RFCTYPE.INT:
                    Initialize(initialName, initialType, initialLength, initialDecimals, 0);
                    break;
                case RFCTYPE.FLOAT:
                    Initialize(initialName, initialType, initialLength, initialDecimals, 0d);
                    break;
                case RFCTYPE.BYTE:
                    // The BYTE value is zero-filled to exactly initialLength bytes.
                    Initialize(initialName, initialType, initialLength, initialDecimals, new byte[initialLength]);
                    break;
                case RFCTYPE.STRUCTURE:
                    Initialize(initialName, initialType, initialLength, initialDecimals, new RFCStructure());
                    break;
                case RFCTYPE.ITAB:
                    Initialize(initialName, initialType, initialLength, initialDecimals, new RFCTable());
                    break;
                case RFCTYPE.XSTRING:
                    Initialize(initialName, initialType, initialLength, initialDecimals, new byte[0]);
                    break;
                case RFCTYPE.INT2:
                    Initialize(initialName, initialType, initialLength, initialDecimals, (short)0);
                    break;
                case RFCTYPE.INT1:
                    Initialize(initialName, initialType, initialLength, initialDecimals, (byte)0);
                    break;
                case RFCTYPE.INT8:
                    Initialize(initialName, initialType, initialLength, initialDecimals, 0L);
                    break;
                case RFCTYPE.UTCLONG:
                    Initialize(initialName, initialType, initialLength, initialDecimals, AbapTimestamp.InitialValue);
                    break;
                case RFCTYPE.DECF16:
                case RFCTYPE.DECF34:
                    // DECF16 and DECF34 bypass the ParamValue setter, which has no case for them
                    // and would throw. Their value is initialLength raw zero bytes.
                    Name = initialName;
                    Type = initialType;
                    Length = initialLength;
                    Decimals = initialDecimals;
                    SetValueInternal(new byte[initialLength]);
                    break;
            }
        }

        private void Initialize(string initialName, RFCTYPE initialType, int initialLength, int initialDecimals, object initialParamValue)
        {
            Name = initialName;
            Type = initialType;
            Length = initialLength;
            Decimals = initialDecimals;
            // The value is assigned last because the setter validates it against Type.
            ParamValue = initialParamValue;
        }

        /// <summary>
        /// This is an internal function necessary to create a parameter
        /// from the SAP data dictionary.
        /// Only used internally by ERPConnect.
        /// </summary>
        /// <param name="rfcFunInt">RFC function interface.</param>
        /// <param name="r3Connection">R3 connection.</param>
        /// <returns></returns>
        internal static RFCParameter CreateFromDataDictionary(RFCStructure rfcFunInt, IR3Connection r3Connection)
        {
            //
            // Rückwandlung der Exid's in den RFCType
            //

            // define some local variables
            // ---------------------------
            string paraName;
            RFCTYPE paraType;
            int paraLength;
            int paraDecimals;

            // Reads one interface row: PARAMETER, EXID, INTLENGTH, TABNAME, DECIMALS and
            // FIELDNAME. The INTLENGTH and DECIMALS casts require boxed int values.
            paraName = (string)rfcFunInt["PARAMETER"];
            paraType = RFCTableColumnCollection.ExidToRfcType((string)rfcFunInt["EXID"]);
            paraLength = (int)rfcFunInt["INTLENGTH"];

            // Lange Texte haben die länge 1000, wird an RFC bzw.
            // RFC_READ_TABLE aber nicht übergeben.
            // ----------------------------------
            if (paraType == RFCTYPE.STRING || paraType == RFCTYPE.XSTRING)
            {
                paraLength = 1000;
            }

            bool twoBytesPerCharacter = r3Connection.SAPEncodingInfo.TwoBytesPerCharacter;
            // A zero length is repaired per type. CHAR and NUM get one character, which is 2 bytes
            // on a system with two bytes per character. A zero-length STRUCTURE is treated as a
            // table.
            if (paraLength == 0)
            {
                if (paraType == RFCTYPE.CHAR || paraType == RFCTYPE.NUM)
                {
                    paraLength = twoBytesPerCharacter ? 2 : 1;
                }
                else if (paraType == RFCTYPE.STRUCTURE)
                {
                    paraType = RFCTYPE.ITAB;
                }
            }

            string structTable = (string)rfcFunInt["TABNAME"];
            // A structure without TABNAME cannot be resolved. It becomes a one-character CHAR, and
            // no column lookup is made.
            if (string.IsNullOrEmpty(structTable) && paraType == RFCTYPE.STRUCTURE)
            {
                paraType = RFCTYPE.CHAR;
                paraLength = twoBytesPerCharacter ? 2 : 1;
            }

            paraDecimals = (int)rfcFunInt["DECIMALS"];

            // This constructor fills in a placeholder value, such as an empty RFCStructure or
            // RFCTable. For composites it is replaced below once the columns are known.
            var parameter = new RFCParameter(paraName, paraType, paraLength, paraDecimals)
            {
                DDICFieldType = (string)rfcFunInt["FIELDNAME"]
            };

            if (paraType == RFCTYPE.STRUCTURE || paraType == RFCTYPE.ITAB)
            {
                parameter.RetrieveColumnsByStructure(r3Connection, structTable);
            }

            return parameter;
        }

        /// <summary>
        /// Retrieves the columns by structure and sets the paramValue accordingly.
        /// </summary>
        /// <param name="connection">The RFC connection.</param>
        /// <param name="structureName">Name of the structure.</param>
        public void RetrieveColumnsByStructure(IR3Connection connection, string structureName)
        {
            RFCTableColumnCollection columns = RFCTableColumnCollection.Retrieve(structureName, connection);

            // paramValue is set directly, bypassing the setter, so IsSupplied keeps its previous
            // state.
            switch (Type)
            {
                case RFCTYPE.ITAB:
                    // Tables carry the parameter name; structures do not.
                    paramValue = new RFCTable(name, columns);
                    break;
                case RFCTYPE.STRUCTURE:
                    paramValue = new RFCStructure(columns);
                    break;
                default:
                    throw new System.NotSupportedException(Messages.Cantretrievestructureinfoforascalarparameter);
            }

            // If no length specified: use length given by columns
            if (Length == 0)
            {
                Length = columns.RowLength;
            }
        }

        /// <summary>
        /// Returns the length of the value in x chars.
        /// For most types it refers to the number of bytes.
        /// Characters in a <see cref="RFCTYPE.STRING" /> count as 2 or 4 bytes!
        /// </summary>
        [System.Obsolete("Please use Length instead")]
        public int GetLength()
        {
            // A zero-length structure reports its structure's length instead of 0.
            if (Type == RFCTYPE.STRUCTURE && Length == 0)
            {
                return ToStructure().Length;
            }

            return Length;
        }

        /// <summary>
        /// Bypasses the type check and leaves IsSupplied untouched. The caller must pass a value
        /// that matches Type and Length.
        /// </summary>
        public void SetValueInternal(object value)
        {
            paramValue = value ?? throw new System.ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Fills in Length only when it is 0 or negative, and leaves scalars unchanged. The columns
        /// are aligned before the length is read, because the row length depends on the alignment.
        /// </summary>
        internal void Align(bool isUnicode)
        {
            if (0 < Length)
            {
                return;
            }

            switch (Type)
            {
                case RFCTYPE.STRUCTURE:
                    // These casts assume paramValue matches Type; a mismatched value throws
                    // InvalidCastException.
                    RFCStructure valueStructure = (RFCStructure)paramValue;
                    valueStructure.Columns.Align(isUnicode);
                    Length = valueStructure.Length;
                    break;
                case RFCTYPE.ITAB:
                    RFCTable valueTable = (RFCTable)paramValue;
                    valueTable.Columns.Align(isUnicode);
                    Length = valueTable.Columns.RowLength;
                    break;
            }
        }

        /// <summary>
        /// Composite values serialize themselves, while scalars are encoded from Length, Decimals
        /// and Type. Any failure is rethrown as ERPException naming the parameter and the value.
        /// </summary>
        void IRfcSerializable.Write(RfcWriter rfcWriter)
        {
            try
            {
                object value = ParamValue;

                if (value is IRfcSerializable rfcSer)
                {
                    rfcSer.Write(rfcWriter);
                }
                else
                {
                    rfcWriter.Write(value, Length, Decimals, Type);
                }
            }
            catch (System.Exception ex)
            {
                throw new ERPException("Error while converting value '" + ParamValue?.ToString() + "' of parameter '" + Name + "'", ex);
            }
        }

        /// <summary>
        /// Positional writes are not supported; a parameter is only written as a whole.
        /// </summary>
        void IRfcSerializable.Write(RfcWriter rfcWriter, int position)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Composite values are filled in place. Scalars other than DECF16 and DECF34 are replaced
        /// through the ParamValue setter, which revalidates them against Type and sets IsSupplied
        /// to true; DECF16 and DECF34 values are stored directly and also set IsSupplied to true.
        /// </summary>
        void IRfcSerializable.Read(RfcReader rfcReader)
        {
            try
            {
                if (ParamValue is IRfcSerializable rfcSer)
                {
                    rfcSer.Read(rfcReader);
                }
                else if (Type == RFCTYPE.DECF16 || Type == RFCTYPE.DECF34)
                {
                    SetValueInternal(rfcReader.Read(Length, Decimals, Type));
                    IsSupplied = true;
                }
                else
                {
                    ParamValue = rfcReader.Read(Length, Decimals, Type);
                }
            }
            catch (System.Exception ex)
            {
                throw new ERPException("Error while converting value of parameter '" + Name + "'", ex);
            }
        }

        void IRfcSerializable.Read(RfcReader rfcReader, int position)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Determines whether the type of the parameter is a structure.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is struct; otherwise, <c>false</c>.
        /// </returns>
        public bool IsStructure()
        {
            return Type == RFCTYPE.STRUCTURE;
        }

        /// <summary>
        /// Determines whether the type of the parameter is a table.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is a table; otherwise, <c>false</c>.
        /// </returns>
        public bool IsTable()
        {
            return Type == RFCTYPE.ITAB;
        }

        /// <summary>
        /// Converts RFCParameter to a String.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the value's text, not the parameter name.
            return paramValue.ToString();
        }

        /// <summary>
        /// Converts RFCParameter to a byte array.
        /// </summary>
        /// <returns></returns>
        public byte[] ToBytes()
        {
            // Throws InvalidCastException unless the value is a byte array.
            return (byte[])paramValue;
        }

        /// <summary>
        /// Converts RFCParameter to an integer.
        /// </summary>
        /// <returns></returns>
        public int ToInt32()
        {
            // Uses the invariant culture, unlike the ParamValue setter, which uses the current
            // culture.
            return System.Convert.ToInt32(paramValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts RFCParameter to a double.
        /// </summary>
        /// <returns></returns>
        public double ToDouble()
        {
            return System.Convert.ToDouble(paramValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts RFCParameter to a structure.
        /// </summary>
        /// <returns></returns>
        public RFCStructure ToStructure()
        {
            return (RFCStructure)paramValue;
        }

        /// <summary>
        /// Converts RFCParameter to a table.
        /// </summary>
        /// <returns></returns>
        public RFCTable ToTable()
        {
            return (RFCTable)paramValue;
        }

        /// <summary>
        /// Writes the XML data form, not the IXmlPersist form. Disposing the writer flushes it, and
        /// with these settings the stream stays open.
        /// </summary>
        internal void ToXmldata(System.IO.Stream stream)
        {
            using var writer = System.Xml.XmlWriter.Create(stream, xmldataSettings);
            ((IXmlValue)this).Write(writer);
        }

        internal void ReadXmldata(System.IO.Stream stream)
        {
            // Disposing the StreamReader also closes the stream.
            using var textReader = new System.IO.StreamReader(stream, Wellano.Common.Encoding.Utf8NoPreamble.Instance);
            var reader = new SlimXmlReader(textReader);
            ((IXmlValue)this).Read(reader);
        }

        void IXmlValue.Write(System.Xml.XmlWriter writer)
        {
            // In this form only the element name wraps the content; no type or length attributes
            // are written.
            writer.WriteStartElement(RFCStructure.GetXmldataName(name));
            if (paramValue is IXmlValue xmlValue)
            {
                xmlValue.Write(writer);
            }

            // A value that is not IXmlValue writes nothing inside, yet the element still gets an
            // explicit end tag.
            writer.WriteFullEndElement(); // avoid self-closing tag
        }

        void IXmlValue.Read(SlimXmlReader reader)
        {
            // A value that cannot read XML data skips the whole element and keeps its current
            // value.
            if (!(paramValue is IXmlValue xmlValue))
            {
                reader.Skip();
                return;
            }

            // Moves past the parameter's start element so the value reads only its own content.
            reader.Read();
            xmlValue.Read(reader);
        }

        // either <Name Type="Structure" Length="13" Tag="" Decimals="0">
        // or <Matnr Type="Char" Length="18" Tag="" Decimals="0"> CF1512814              </Matnr>
        // <ReturnTable Type="Table" Length="215" Tag="" Decimals="0">
        void IXmlPersist.Write(System.Xml.XmlWriter writer)
        {
            // Attributes are written first. For composites the column collection is written ahead
            // of the data, because Read builds the columns before it reads the rows.
            string xmlName = XmlHelper.OriginalNameToXmlName(name);
            writer.WriteStartElement(xmlName);
            writer.WriteAttributeString("Type", Type.ToString());
            writer.WriteAttributeString("Length", Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // A null Tag is written as empty. Reading returns a string, so a non-string Tag comes
            // back as its text.
            writer.WriteAttributeString("Tag", Tag == null ? string.Empty : Tag.ToString());
            writer.WriteAttributeString("Decimals", decimals.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // bool.ToString writes "True" or "False", which bool.Parse accepts on read.
            writer.WriteAttributeString("IsSupplied", IsSupplied.ToString());

            if (paramValue is IXmlPersist xml)
            {
                if (IsStructure())
                {
                    ((IXmlPersist)ToStructure().Columns).Write(writer);
                }
                else if (IsTable())
                {
                    ((IXmlPersist)ToTable().Columns).Write(writer);
                }

                xml.Write(writer);
            }
            else
            {
                // Scalars are written as the element's text.
                string valueString = XmlHelper.ScalarToXmlPersist(paramValue, Type);
                writer.WriteValue(valueString);
            }

            writer.WriteEndElement();
        }

        /// <inherit />
        void IXmlPersist.Read(System.Xml.XmlReader reader)
        {
            //   <Name Type="Structure" Length="13" Tag="">
            //     <Structure rowlength="13">
            //       <column name="CF_NR" length="10" decimals="0" type="Char" />
            //       <column name="MATERIAL_EXTERNAL" length="18" decimals="0" type="Char" />
            //       <column name="MATERIAL_GUID" length="16" decimals="0" type="Byte" />
            //       <column name="MATERIAL_VERSION" length="10" decimals="0" type="Char" />
            //     </Structure>
            //

            if (reader.IsStartElement())
            {
                // Assigned through the Name setter, so the name comes back trimmed and
                // upper-cased.
                Name = XmlHelper.XmlNameToOriginalName(reader.Name);

                string attributeValue = reader.GetAttribute("Type");
                // A missing or empty attribute keeps the current value, so defaults come from the
                // instance being read into.
                if (!string.IsNullOrEmpty(attributeValue))
                {
                    // Enum.Parse is case-sensitive here. Write uses Type.ToString, so names
                    // round-trip, and an unknown name throws ArgumentException.
                    Type = (RFCTYPE)System.Enum.Parse(typeof(RFCTYPE), attributeValue);
                }

                attributeValue = reader.GetAttribute("Length");
                if (!string.IsNullOrEmpty(attributeValue))
                {
                    Length = int.Parse(attributeValue, System.Globalization.CultureInfo.InvariantCulture);
                }

                Tag = reader.GetAttribute("Tag");

                attributeValue = reader.GetAttribute("Decimals");
                if (!string.IsNullOrEmpty(attributeValue))
                {
                    // Written to the field directly, so the negativity check of Decimals is not
                    // applied.
                    decimals = int.Parse(attributeValue, System.Globalization.CultureInfo.InvariantCulture);
                }

                attributeValue = reader.GetAttribute("IsSupplied");
                if (!string.IsNullOrEmpty(attributeValue))
                {
                    IsSupplied = bool.Parse(attributeValue);
                }

                // An empty element is consumed whole, and the value stays unchanged.
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    if (reader.HasValue)
                    {
                        // Assigned directly, bypassing the setter's type check and leaving
                        // IsSupplied as read from the attribute.
                        paramValue = XmlHelper.XmlPersistToScalar(reader.ReadContentAsString(), Type);
                        reader.ReadEndElement();
                    }
                    else if (reader.IsStartElement("Structure"))
                    {
                        // The columns come first and must be read before the data, which needs
                        // them to lay out its rows.
                        RFCTableColumnCollection columns = new RFCTableColumnCollection();
                        ((IXmlPersist)columns).Read(reader);
                        if (IsStructure())
                        {
                            RFCStructure data = new RFCStructure(columns);

                            // The item element is optional; without it the structure or table
                            // stays empty.
                            if (reader.IsStartElement("item"))
                            {
                                ((IXmlPersist)data).Read(reader);
                            }

                            paramValue = data;
                        }
                        else if (IsTable())
                        {
                            RFCTable data = new RFCTable(name, columns);

                            if (reader.IsStartElement("item"))
                            {
                                ((IXmlPersist)data).Read(reader);
                            }

                            paramValue = data;
                        }

                        // Closes the parameter element.
                        reader.ReadEndElement();
                    }
                    else
                    {
                        paramValue = XmlHelper.XmlPersistToScalar(null, Type);
                        reader.Skip();
                    }
                }
                else
                {
                    // Consumes the self-closing element so the reader moves on to the next
                    // sibling.
                    reader.ReadStartElement();
                }
            }
        }
    }
}
