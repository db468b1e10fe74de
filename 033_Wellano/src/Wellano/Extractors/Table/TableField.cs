/*
 * Describes one selectable table column on top of the base ABAP column metadata, adding output
 * formatting, currency reference, aggregation and index settings. Instances are built from a DFIES
 * dictionary row by NewFromDfies, refreshed from an RFC_DB_FLD row, combined with Merge, and read
 * and written through ReadJsonProperty and WriteJsonFields. Optional settings live in nullable
 * fields whose setters turn the default value into null, so only non-default values are held and
 * written. When a query is built, ToRfcTableColumn or its legacy variant describes the raw RFC
 * column for the field, and NewResultColumn describes the column handed to the consumer. Both
 * choose their shape from the aggregate function and the conversion-routine flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ERPConnect;
using Wellano.Extractors.Common;
using Wellano.Extractors.Conversion;
using Wellano.Json;

namespace Wellano.Extractors.Table
{
    /// <summary>
    /// metadata for fields (columns) in results from the RFC_READ_TABLE function
    /// </summary>
    internal sealed class TableField : AbapColumn, IReferencedField, Wellano.Common.IHasName
    {
        /// <summary>
        /// In these nullable backing fields, null stands for the default (None, false, the derived
        /// length, or no text). WriteJsonFields writes the fields themselves, so a default is
        /// passed on as null.
        /// </summary>
        private IndexDirection? indexDirection;
        private bool? conversionRoutineEnabled;
        /// <summary>
        /// Null means FormattedLength is derived from type, length and decimals; a value here is an
        /// explicit override.
        /// </summary>
        private int? formattedLength;
        private string checkTable;
        private string referenceTableName;
        private string referenceFieldName;
        private bool? isCurrency;
        private AggregateFunction? aggregateFunction;

        /// <summary>
        /// The chained constructor sets and checks Table first; every other metadata value keeps
        /// its base default until set.
        /// </summary>
        public TableField(Table table, string name)
            : this(table)
        {
            base.Name = name;
        }

        internal TableField(Table table)
        {
            // All public and internal constructors reject a null table. Only the copy constructor
            // takes Table from its template without this check.
            this.Table = table ?? throw new ArgumentNullException(nameof(table));
        }

        public TableField(Table table, string name, string description,
            AbapType abapType, int length, int decimalCount, bool isPrimaryKey,
            int formattedLength, string conversionRoutine)
            : base(name, description, abapType, length, decimalCount, isPrimaryKey)
        {
            this.Table = table ?? throw new ArgumentNullException(nameof(table));
            // This is assigned after the base constructor has stored type, length and decimals,
            // because the setter compares against the length derived from them. If that derived
            // length equals formattedLength, null is stored and the getter keeps deriving it.
            this.FormattedLength = formattedLength;
            this.ConversionRoutine = conversionRoutine;
        }

        public TableField(Table table, string name, string description,
            AbapType abapType, int length, int decimalCount, bool isPrimaryKey,
            int formattedLength)
            : base(name, description, abapType, length, decimalCount, isPrimaryKey)
        {
            this.Table = table ?? throw new ArgumentNullException(nameof(table));
            this.FormattedLength = formattedLength;
        }

        public Table Table { get; set; }

        // Mutable extended metadata
        public string CheckTable
        {
            get => this.checkTable;
            set
            {
                // Empty text is stored as null, so a missing check table has a single
                // representation; the reference table and field names follow the same rule.
                this.checkTable = string.IsNullOrEmpty(value)
                    ? null
                    : value;
            }
        }

        public bool ConversionRoutineEnabled
        {
            get => this.conversionRoutineEnabled.GetValueOrDefault();
            // False is stored as null, so only an enabled routine is held and serialized;
            // IsCurrency follows the same rule.
            set => this.conversionRoutineEnabled = value
                ? true
                : new bool?();
        }

        public int FormattedLength
        {
            get
            {
                if (this.formattedLength.HasValue)
                {
                    return this.formattedLength.GetValueOrDefault();
                }

                // With no override, the length is recomputed on every read, so it follows later
                // changes to type or length, such as those made by UpdateFromRfcDbFld.
                return ToFormattedLength(this.AbapType, this.Length, this.DecimalCount);
            }

            private set
            {
                // Zero, or a value equal to the derived length, clears the override; any other
                // value is kept as it is.
                this.formattedLength = value == 0 || ToFormattedLength(this.AbapType, this.Length, this.DecimalCount) == value
                    ? new int?()
                    : value;
            }
        }

        public string ReferenceTableName
        {
            get => this.referenceTableName;
            set => this.referenceTableName = string.IsNullOrEmpty(value)
                ? null
                : value;
        }

        public string ReferenceFieldName
        {
            get => this.referenceFieldName;
            set => this.referenceFieldName = string.IsNullOrEmpty(value)
                ? null
                : value;
        }

        public bool IsCurrency
        {
            get => this.isCurrency.GetValueOrDefault();
            set => this.isCurrency = value
                ? true
                : new bool?();
        }

        /// <summary>
        /// This is true only for a plain currency column. Fields with a conversion routine or an
        /// aggregate are handled by earlier branches in the result-column builders, before the
        /// currency case.
        /// </summary>
        public bool ShouldConvertCurrency => this.IsCurrency && !this.ConversionRoutineEnabled && !this.aggregateFunction.HasValue;

        public AggregateFunction AggregateFunction
        {
            get => this.aggregateFunction.GetValueOrDefault();
            // None is stored as null; IndexDirection uses the same mapping below.
            set => this.aggregateFunction = value == AggregateFunction.None
                ? new AggregateFunction?()
                : value;
        }

        public IndexDirection IndexDirection
        {
            get => this.indexDirection.GetValueOrDefault();
            set => this.indexDirection = value == IndexDirection.None
                ? new IndexDirection?()
                : value;
        }

        /// <summary>
        /// This is set only from a DFIES row, from JSON or by copying.
        /// </summary>
        public bool IsClientField { get; private set; }

        public string ConversionRoutine { get; private set; }

        // Copy constructor
        private TableField(TableField template)
            : base(template)
        {
            // Nullable backing fields are copied directly, so defaults stay null in the copy.
            // ConversionRoutineEnabled goes through its setter, which yields the same null-or-true
            // state.
            this.Table = template.Table;
            this.formattedLength = template.formattedLength;
            this.aggregateFunction = template.aggregateFunction;
            this.ConversionRoutineEnabled = template.ConversionRoutineEnabled;
            this.indexDirection = template.indexDirection;
            this.CheckTable = Extensions.CopyDeep(template.CheckTable);
            this.ConversionRoutine = template.ConversionRoutine;

            // fields used for currency conversion
            this.referenceTableName = template.referenceTableName;
            this.referenceFieldName = template.referenceFieldName;
            this.isCurrency = template.isCurrency;
            this.IsClientField = template.IsClientField;
        }

        /// <summary>
        /// merges another data set into this one
        /// Use this when a table with a longer column list has been specified, replacing this
        /// </summary>
        /// <param name="field">field to merge into this one</param>
        public void Merge(TableField field)
        {
            if (field == null)
            {
                return;
            }

            base.Merge(field);
            // Values from the other field replace this one's, including nulls that reset an
            // override. Only ConversionRoutineEnabled is combined, so a routine enabled on either
            // side stays enabled. CheckTable, IsClientField and Table are left unchanged.
            this.formattedLength = field.formattedLength;
            this.aggregateFunction = field.aggregateFunction;
            this.indexDirection = field.indexDirection;
            this.referenceFieldName = field.referenceFieldName;
            this.referenceTableName = field.referenceTableName;
            this.isCurrency = field.isCurrency;
            this.ConversionRoutineEnabled = field.ConversionRoutineEnabled || this.ConversionRoutineEnabled;
            this.ConversionRoutine = field.ConversionRoutine;
        }

        /// <summary>
        /// Deep copy through the private copy constructor; the base part is copied by the base copy
        /// constructor.
        /// </summary>
        public override object ObjectCopyDeep() => new TableField(this);

        /// <summary>
        /// Null names come out as empty quotes, because string concatenation treats null as empty.
        /// </summary>
        public string CreateGuiReferenceHint() => "Reference field: '" + this.ReferenceFieldName +
            "', Reference table: '" + this.ReferenceTableName + "'";

        private static string DetermineColumnDescription(RFCStructure columnRow)
        {
            // Texts are tried in this order and the first non-empty one wins. For example, with
            // FIELDTEXT empty and SCRTEXT_L set, SCRTEXT_L is returned.
            string[] oneDescriptionByPrecedence =
            {
                "FIELDTEXT",
                "SCRTEXT_L",
                "SCRTEXT_M",
                "SCRTEXT_S",
                "REPTEXT"
            };
            for (int i = 0; i < oneDescriptionByPrecedence.Length; i++)
            {
                string columnName = oneDescriptionByPrecedence[i];
                string text = (string)columnRow[columnName];
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }

            // Returned only when all five texts are null or empty.
            return null; // no description
        }

        /// <summary>
        /// Builds a field from one DFIES row, or returns null when no length can be determined for
        /// its type, so callers have to handle a null result.
        /// </summary>
        internal static TableField NewFromDfies(Table table, RFCStructure dfies, bool isUnicode)
        {
            string rollNameForLength = (string)dfies["ROLLNAME"];
            string ddicType = (string)dfies["DATATYPE"];
            AbapType type = FromDataElementAndDdicType(in rollNameForLength, in ddicType);
            // A non-zero OUTPUTLEN selects the normal length rules; zero leaves only the
            // character-like types below.
            int formattedLength = AbapString.ParseUnsignedInteger((string)dfies["OUTPUTLEN"]);

            int length;
            if (formattedLength != 0)
            {
                // Packed numbers take LENG directly. Every other type converts its INTLEN byte
                // count through FromByteLength, which is given the unicode flag.
                if (type == AbapType.PackedNumber)
                {
                    length = AbapString.ParseUnsignedInteger((string)dfies["LENG"]);
                }
                else
                {
                    int byteLength = AbapString.ParseUnsignedInteger((string)dfies["INTLEN"]);
                    length = FromByteLength(type, byteLength, isUnicode);
                }
            }
            else if ((type == AbapType.CharacterString) || (type == AbapType.CharacterStringClob) ||
                     (type == AbapType.GeometryEwkb))
            {
                // this is legacy behaviour of the extractors, can't be sure why we are not using INTLEN etc.
                length = AbapString.ParseUnsignedInteger((string)dfies["LENG"]);
            }
            else
            {
                // Any other type with zero output length produces no field.
                return null;
            }

            TableField condenserField = new TableField(table, (string)dfies["FIELDNAME"],
                DetermineColumnDescription(dfies), type,
                length, AbapString.ParseUnsignedInteger((string)dfies["DECIMALS"]),
                AbapString.ParseBoolean((string)dfies["KEYFLAG"]), formattedLength,
                (string)dfies["CONVEXIT"])
            {
                // The object initializer runs after the constructor, so these values pass through
                // the normalizing setters: empty CHECKTABLE, REFTABLE and REFFIELD become null. A
                // DATATYPE of CURR marks a currency field.
                CheckTable = dfies["CHECKTABLE"].ToString(),
                IsClientField = "CLNT".Equals((string)dfies["DATATYPE"]), // CLNT is a client field (MANDT)
                ReferenceTableName = (string)dfies["REFTABLE"],
                ReferenceFieldName = (string)dfies["REFFIELD"],
                IsCurrency = "CURR".Equals((string)dfies["DATATYPE"])
            };

            return condenserField;
        }

        internal void UpdateFromRfcDbFld(RFCStructure rfcDbFld)
        {
            // Overwrites name, description, type and length from an RFC_DB_FLD row and leaves the
            // extended settings as they are. A FormattedLength without an override is then derived
            // from the new values.
            this.Name = (string)rfcDbFld["FIELDNAME"];
            this.Description = (string)rfcDbFld["FIELDTEXT"];
            this.AbapType = FromAbapTypeId((string)rfcDbFld["TYPE"]);
            // The checked cast throws OverflowException when LENGTH does not fit an int. AbapType
            // is assigned first because FromDdicLength converts according to the new type.
            int ddicLength = checked((int)AbapString.ParseSignedInteger((string)rfcDbFld["LENGTH"]));
            this.Length = FromDdicLength(this.AbapType, ddicLength);
        }

        internal RFCTableColumn ToRfcTableColumn(int columnIndex, bool isUnicode)
        {
            // Columns are named by position, so index 7 gives "C0007". The format sets a minimum
            // of four digits, so index 12345 gives "C12345".
            string columnName = "C" + columnIndex.ToString("0000", CultureInfo.InvariantCulture);

            RFCTYPE type;
            // The aggregate decides the shape before the conversion routine does. COUNT gives a
            // 4-byte INT and AVG an 8-byte FLOAT, while MIN, MAX and SUM keep the field's own RFC
            // type and byte length and throw when the type has no RFC mapping.
            switch (this.AggregateFunction)
            {
                case AggregateFunction.COUNT:
                    type = RFCTYPE.INT;
                    return new RFCTableColumn(columnName, 4, this.DecimalCount, type);
                case AggregateFunction.AVG:
                    type = RFCTYPE.FLOAT;
                    return new RFCTableColumn(columnName, 8, this.DecimalCount, type);
                case AggregateFunction.MAX:
                case AggregateFunction.MIN:
                case AggregateFunction.SUM:
                    AbapType typeToConvert = this.AbapType;
                    RFCTYPE? conversionResult = ToRfcType(typeToConvert);
                    if (!conversionResult.HasValue)
                    {
                        throw new AbapToRfcTypeConversionException(typeToConvert);
                    }

                    type = conversionResult.Value;
                    int maxLength = ToByteLength(typeToConvert, this.Length, isUnicode);
                    return new RFCTableColumn(columnName, maxLength, this.DecimalCount, type);
            }

            // With a conversion routine, the column carries the converted output text, so it is
            // typed as a character string of FormattedLength instead of the native type and
            // Length.
            AbapType abapType = this.ConversionRoutineEnabled ? AbapType.CharacterString : this.AbapType;
            int length = this.ConversionRoutineEnabled ? this.FormattedLength : this.Length;

            RFCTYPE? conversion = ToRfcType(abapType);
            if (!conversion.HasValue)
            {
                throw new AbapToRfcTypeConversionException(this.AbapType);
            }

            type = conversion.Value;
            // The unicode flag goes into ToByteLength, so the same field can get a different byte
            // width on another system.
            int byteLength = ToByteLength(abapType, length, isUnicode);
            return new RFCTableColumn(columnName, byteLength, this.DecimalCount, type);
        }

        internal RFCTableColumn ToRfcTableColumnLegacy(int columnIndex, bool isUnicode)
        {
            string columnName = "C" + columnIndex.ToString("0000", CultureInfo.InvariantCulture);

            RFCTYPE type;
            // This differs from ToRfcTableColumn only for MIN, MAX and SUM, which here become
            // 8-byte FLOAT columns instead of keeping the field's type.
            switch (this.AggregateFunction)
            {
                case AggregateFunction.MIN:
                case AggregateFunction.MAX:
                case AggregateFunction.AVG:
                case AggregateFunction.SUM:
                    // AVG, SUM always return float values
                    // MIN / MAX for some reason don't return the original values (always tested for DATS)
                    type = RFCTYPE.FLOAT;
                    return new RFCTableColumn(columnName, 8, this.DecimalCount, type);
                case AggregateFunction.COUNT:
                    type = RFCTYPE.INT;
                    return new RFCTableColumn(columnName, 4, this.DecimalCount, type);
            }

            AbapType abapType = this.ConversionRoutineEnabled ? AbapType.CharacterString : this.AbapType;
            int length = this.ConversionRoutineEnabled ? this.FormattedLength : this.Length;

            RFCTYPE? conversion = ToRfcType(abapType);
            if (!conversion.HasValue)
            {
                throw new AbapToRfcTypeConversionException(this.AbapType);
            }

            type = conversion.Value;
            int byteLength = ToByteLength(abapType, length, isUnicode);
            return new RFCTableColumn(columnName, byteLength, this.DecimalCount, type);
        }

        private ResultColumn CreateLegacyResultColumn(ColumnNameConverter columnNameConverter, bool adjustCurrencyDecimals)
        {
            // Here the conversion routine takes precedence over any aggregate: the result is a
            // string column of up to FormattedLength characters.
            if (this.ConversionRoutineEnabled)
            {
                return ResultColumn.NewStringLengthMax(columnNameConverter, this.Name, this.Description,
                    this.Table.Name, this.FormattedLength, this.IsPrimaryKey);
            }

            switch (this.AggregateFunction)
            {
                case AggregateFunction.None:
                    // A currency-adjusted column is used only when the caller asks for it and
                    // ShouldConvertCurrency holds; otherwise the column mirrors the field's own
                    // metadata.
                    if (adjustCurrencyDecimals && this.ShouldConvertCurrency)
                    {
                        // adjust currency precision when requested
                        return ResultColumn.NewCurrencyAdjustedDecimals(columnNameConverter, this.Name,
                            this.Description, this.Table.Name, this.Length, this.IsPrimaryKey);
                    }

                    return ResultColumn.New(columnNameConverter, this, this.Table.Name);
                case AggregateFunction.COUNT:
                    return ResultColumn.NewInt(columnNameConverter, this.Name, this.Description,
                        this.Table.Name, "Count");
                case AggregateFunction.AVG:
                    // In the legacy shape, AVG, MAX, MIN and SUM all become double columns,
                    // matching the FLOAT columns produced by ToRfcTableColumnLegacy.
                    return ResultColumn.NewDouble(columnNameConverter, this.Name, this.Description,
                        this.Table.Name, "Mean");
                case AggregateFunction.MAX:
                    return ResultColumn.NewDouble(columnNameConverter, this.Name, this.Description,
                        this.Table.Name, "Max");
                case AggregateFunction.MIN:
                    return ResultColumn.NewDouble(columnNameConverter, this.Name, this.Description,
                        this.Table.Name, "Min");
                case AggregateFunction.SUM:
                    return ResultColumn.NewDouble(columnNameConverter, this.Name, this.Description,
                        this.Table.Name, "Sum");
                default:
                    // Reached only for an AggregateFunction value that has no case above.
                    throw new InvalidOperationException(FormattableString.Invariant($"Aggregate function {this.AggregateFunction} not supported"));
            }
        }

        private ResultColumn CreateResultColumn(ColumnNameConverter columnNameConverter, bool adjustCurrencyDecimals)
        {
            if (this.ConversionRoutineEnabled)
            {
                return ResultColumn.NewStringLengthMax(columnNameConverter, this.Name, this.Description,
                    this.Table.Name, this.FormattedLength, this.IsPrimaryKey);
            }

            switch (this.AggregateFunction)
            {
                case AggregateFunction.None:
                    if (adjustCurrencyDecimals && this.ShouldConvertCurrency)
                    {
                        // adjust currency precision when requested
                        return ResultColumn.NewCurrencyAdjustedDecimals(columnNameConverter, this.Name,
                            this.Description, this.Table.Name, this.Length, this.IsPrimaryKey);
                    }

                    return ResultColumn.New(columnNameConverter, this, this.Table.Name);
                case AggregateFunction.COUNT:
                    return ResultColumn.NewInt(columnNameConverter, this.Name, this.Description,
                        this.Table.Name, "Count");
                case AggregateFunction.AVG:
                    return ResultColumn.NewDouble(columnNameConverter, this.Name, this.Description,
                        this.Table.Name, "Mean");
                case AggregateFunction.MAX:
                    // Outside the legacy shape, MIN, MAX and SUM keep the field's own result type
                    // with the aggregate name attached. This matches ToRfcTableColumn, which keeps
                    // the native RFC type for them.
                    return ResultColumn.New(columnNameConverter, this, this.Table.Name)
                        .With("Max");
                case AggregateFunction.MIN:
                    return ResultColumn.New(columnNameConverter, this, this.Table.Name)
                        .With("Min");
                case AggregateFunction.SUM:
                    return ResultColumn.New(columnNameConverter, this, this.Table.Name)
                        .With("Sum");
                default:
                    throw new InvalidOperationException(FormattableString.Invariant($"Aggregate function {this.AggregateFunction} not supported"));
            }
        }

        public ResultColumn NewResultColumn(ColumnNameConverter columnNameConverter, bool currencyConversionEnabled, bool useLegacyAggregateMetadata)
        {
            ResultColumn resultColumn;
            // The legacy flag selects between the two builders, which differ only in how MIN, MAX
            // and SUM are typed.
            if (useLegacyAggregateMetadata)
            {
                resultColumn = this.CreateLegacyResultColumn(columnNameConverter, currencyConversionEnabled);
            }
            else
            {
                resultColumn = this.CreateResultColumn(columnNameConverter, currencyConversionEnabled);
            }

            // Reference details are attached only when a reference field is known. Its name is
            // passed through the same column name converter, together with the reference table
            // name.
            if (!string.IsNullOrEmpty(this.referenceFieldName))
            {
                resultColumn.ReferenceTable = this.referenceTableName;
                resultColumn.ReferenceField = columnNameConverter.Convert(this.referenceFieldName, string.Empty,
                    this.referenceTableName, string.Empty);
            }

            return resultColumn;
        }

        /// <summary>
        /// Defaults to the non-legacy aggregate shape.
        /// </summary>
        public ResultColumn NewResultColumn(ColumnNameConverter columnNameConverter, bool currencyConversionEnabled)
            => this.NewResultColumn(columnNameConverter, currencyConversionEnabled, false);

        /// <summary>
        /// Maps JSON member names to properties. Most go through the normalizing setters, so
        /// defaults end up null just as in fields built in code; unknown members go to the base
        /// class.
        /// </summary>
        public override void ReadJsonProperty(JsonReader reader, string member)
        {
            switch (member)
            {
                case "conversionRoutineEnabled":
                    this.ConversionRoutineEnabled = reader.ReadBoolean();
                    break;
                case "formattedLength":
                    // The setter compares against the length derived from the AbapType, Length and
                    // DecimalCount read so far, so the stored override depends on the order in
                    // which members appear.
                    this.FormattedLength = reader.ReadInt32();
                    break;
                case "checkTable":
                    this.CheckTable = reader.ReadString();
                    break;
                case "aggregateFunction":
                    this.AggregateFunction = reader.ReadEnum<AggregateFunction>();
                    break;
                case "indexed":
                    // The JSON names "indexed" and "conversionExit" map to IndexDirection and
                    // ConversionRoutine; WriteJsonFields uses the same names.
                    this.IndexDirection = reader.ReadEnum<IndexDirection>();
                    break;
                case "conversionExit":
                    this.ConversionRoutine = reader.ReadString();
                    break;
                case "referenceTable":
                    this.ReferenceTableName = reader.ReadString();
                    break;
                case "referenceField":
                    this.referenceFieldName = reader.ReadString();
                    break;
                case "isCurrency":
                    this.IsCurrency = reader.ReadBoolean();
                    break;
                case "isClientField":
                    this.IsClientField = reader.ReadBoolean();
                    break;
                default:
                    base.ReadJsonProperty(reader, member);
                    break;
            }
        }

        public override void WriteJsonFields(JsonWriter writer)
        {
            // Base members are written first, then the backing fields, so non-set optional values
            // are passed as null rather than as their defaults.
            base.WriteJsonFields(writer);

            writer.Write("conversionRoutineEnabled", this.conversionRoutineEnabled);
            writer.Write("formattedLength", this.formattedLength);
            writer.Write("checkTable", this.checkTable);
            writer.Write("aggregateFunction", this.aggregateFunction);
            writer.Write("indexed", this.indexDirection);
            writer.Write("conversionExit", this.ConversionRoutine);
            writer.Write("referenceTable", this.referenceTableName);
            writer.Write("referenceField", this.referenceFieldName);
            writer.Write("isCurrency", this.isCurrency);
            writer.Write("isClientField", this.IsClientField);
        }
    }
}
