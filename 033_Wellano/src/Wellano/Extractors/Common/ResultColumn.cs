using System;
using System.Text;
using ERPConnect;
using Wellano.Extractors.Conversion;
using Wellano.Json;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Represents a column of the output table. The name, name and descriptions are provided by <see cref="AbapColumn"/>.
	/// An extractor can transform the columns to something different that fits better into its destination. Datatypes can be changed using the 
	/// <see cref="ResultType"/> property.
	/// </summary>
	internal sealed class ResultColumn : JsonSerializableObject
	{
		/// <summary>
		/// The original technical name of the column
		/// </summary>
		private readonly string technicalName;

		/// <summary>
		/// This value is passed only to the column name converter and is not serialized.
		/// </summary>
		private readonly string namePrefix;

		/// <summary>
		/// The function to apply to this column
		/// </summary>
		private string functionName;

		/// <summary>
		/// Returns the name of the result column. Call this method instead of the <see cref="Name"/>
		/// property to prevent multiple initialization and transformation steps.
		/// </summary>
		/// <param name="converter">The instance that converts the column name</param>
		/// <returns>The column name transformed according to the convert formatting settings</returns>
		public string GetName(in ColumnNameConverter converter) => converter.Convert(this.TechnicalName, this.Description, this.namePrefix, this.functionName);

		/// <summary>
		/// Gets the name of the result column
		/// </summary>
		/// <remarks>The name is built by initializing the <see cref="ColumnNameConverter"/> with the result of this
		/// instance's <see cref="ColumnNameConverter.Format"/> property. If you already have the <see cref="ColumnNameConverter"/>
		/// instance you can use <see cref="GetName(in ColumnNameConverter)"/> to prevent multiple initialization and transformation steps.</remarks>
		public string Name
		{
			get
			{
				// The property is copied into a local first because it cannot be passed by
				// in-reference directly.
				var converter = this.ColumnNameConverter;
				return this.GetName(in converter);

			}
		}

		/// <summary>
		/// Gets the name of the ABAP column in SAP
		/// </summary>
		public string TechnicalName => this.technicalName;

		/// <summary>
		/// Gets the description of the ABAP column in SAP
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Gets or sets the datatype of the result column
		/// </summary>
		public ResultType ResultType { get; set; }

		/// <summary>
		/// <see cref="ResultType.StringLengthMax"/>: The length of the string
		/// <para/><see cref="ResultType.ByteArrayLengthExact"/>: The number of bytes. The ByteArray will have that length independent of the length of the actual value. (It will be zero-padded or truncated.)
		/// <para/>others: No meaning
		/// </summary>
		public int Length { get; private set; }

		/// <summary>
		/// This is meaningful for Decimal columns. The factory sets it to 0 for most other types.
		/// </summary>
		public int DecimalsCount { get; }

		/// <summary>
		/// Indicates whether this column is surrogate key. The table's primary key is the set of all columns that are marked as <see cref="IsPrimaryKey"/>, or the set of 
		/// all columns marked as <see cref="IsSurrogateKey"/> if no column is marked as primary key. Only surrogate key columns will be encrypted if encryption is activated.
		/// </summary>
		public bool IsSurrogateKey { get; set; }

		/// <summary>
		/// Indicates whether this column is primary key
		/// </summary>
		/// <remarks>
		/// The table's primary key is the set of all columns that are marked as <see cref="IsPrimaryKey"/>, or the set of 
		/// all columns marked as <see cref="IsSurrogateKey"/> if no column is marked as primary key
		/// </remarks>
		public bool IsPrimaryKey { get; set; }

		/// <summary>
		/// Indicates whether this column will be encrypted. Only columns marked as scurrogate key are encrypted though.
		/// </summary>
		public bool IsEncrypted { get; set; }

		/// <summary>
		/// Gets or sets the name conversion to use to compute <see cref="Name"/>
		/// </summary>
		public ColumnNameConverter ColumnNameConverter { get; set; }

		/// <summary>
		/// Indicates the function to apply while querying the data. Any member except 
		/// <see cref="ResultType.RawString"/>, <see cref="ResultType.RawByteArray"/>, 
		/// <see cref="ResultType.RawIntDateTime"/> supports a function. If a function is given that is not supported a 
		/// <see cref="FunctionNotSupportedException"/> will be thrown.
		/// </summary>
		/// <remarks>
		/// Only extractors that support the functionality have to implement it. If they don't, an exception will be thrown at runtime 
		/// only if a function name was given.
		/// </remarks>
		public string FunctionName
		{
			get { return this.functionName; }
			set { this.functionName = value; }
		}

		/// <summary>
		/// Indicates to which column from another table this column references. The concatenation of <see cref="ReferenceTable"/> and this property 
		/// is used to generate a more specific alias.
		/// </summary>
		public string ReferenceField { get; set; } = String.Empty;

		/// <summary>
		/// Indicates to which table from another table this column references. The concatenation of this property and <see cref="ReferenceField"/> 
		/// is used to generate a more specific alias.
		/// </summary>
		public string ReferenceTable { get; set; } = String.Empty;

		private ResultColumn(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, string functionName, ResultType resultType, int length, int decimalCount, bool isPrimaryKey, bool isEncrypted, bool isSurrogateKey)
		{
			// This is the only constructor that validates the converter; the copy constructor
			// takes the source's converter as it is.
			this.ColumnNameConverter = columnNameConverter ?? throw new ArgumentNullException(nameof(columnNameConverter));
			this.technicalName = name;
			this.Description = description;
			this.namePrefix = namePrefix;
			this.functionName = functionName;
			this.ResultType = resultType;
			this.Length = length;
			this.DecimalsCount = decimalCount;
			this.IsPrimaryKey = isPrimaryKey;
			this.IsEncrypted = isEncrypted;
			this.IsSurrogateKey = isSurrogateKey;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="resultColumn">The source instance of this copy</param>
		public ResultColumn(ResultColumn resultColumn)
		{
			// This copy includes ReferenceField and ReferenceTable, which the private constructor
			// leaves at String.Empty.
			this.Description = resultColumn.Description;
			this.Length = resultColumn.Length;
			this.functionName = resultColumn.functionName;
			this.namePrefix = resultColumn.namePrefix;
			this.technicalName = resultColumn.technicalName;
			this.DecimalsCount = resultColumn.DecimalsCount;
			this.IsEncrypted = resultColumn.IsEncrypted;
			this.ReferenceField = resultColumn.ReferenceField;
			this.ReferenceTable = resultColumn.ReferenceTable;
			this.ResultType = resultColumn.ResultType;
			this.ColumnNameConverter = resultColumn.ColumnNameConverter;
			this.IsPrimaryKey = resultColumn.IsPrimaryKey;
			this.IsSurrogateKey = resultColumn.IsSurrogateKey;
		}

		/// <summary>
		/// Returns a shallow copy of this instance with its <see cref="ResultType"/> replaced with the given value.
		/// </summary>
		public ResultColumn With(in ResultType newType) => new ResultColumn(this) { ResultType = newType };

		/// <summary>
		/// Returns a shallow copy of this instance with its <see cref="ResultType"/> and <see cref="Length"/> replaced with the given values.
		/// </summary>
		public ResultColumn With(in ResultType newType, in int newLength) => new ResultColumn(this) { ResultType = newType, Length = newLength };

		/// <summary>
		/// Returns a shallow copy of this instance with its <see cref="FunctionName"/> replaced with the given value.
		/// </summary>
		public ResultColumn With(in string function) => new ResultColumn(this) { FunctionName = function };


		/// <summary>
		/// Factory method that creates a new instance for use in tests. Like the constructor of the class but accepts a datatype from ERPConnect instead of the 
		/// extractor's datatypes.
		/// </summary>
		/// <param name="columnNameConverter">The instance to use when computing the final result column name</param>
		/// <param name="name">The name of the column in SAP</param>
		/// <param name="description">The description of the column in SAP</param>
		/// <param name="namePrefix">The prefix to use when computing the final result column name</param>
		/// <param name="abapType">ERPConnect's column type. It will be converted to the extractor's type that is closest.</param>
		/// <param name="length">Same as name of constructor param</param>
		/// <param name="decimalCount">Same as name of constructor param</param>
		/// <param name="isPrimaryKey">Indicates whether this is primary key column</param>
		/// <param name="isEncrypted">Same as name of constructor param</param>
		/// <param name="isSurrogateKey">Same as name of constructor param</param>
		public static ResultColumn New(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, AbapType abapType, int length, int decimalCount, bool isPrimaryKey, bool isEncrypted = false, bool isSurrogateKey = false)
		{
			// Each branch fixes length and decimal count to what the target type uses. Fixed-size
			// numeric types get length 0 because their size comes from the type.
			ResultType resultType;
			switch (abapType)
			{
				case AbapType.CharacterString:
					resultType = ResultType.StringLengthMax;
					decimalCount = 0;
					break;
				case AbapType.NumericCharacterString:
				case AbapType.PostingPeriod:
					resultType = ResultType.NumericString;
					decimalCount = 0;
					break;
				case AbapType.Date:
					resultType = ResultType.Date;
					// An ABAP date is always 8 characters, so the length passed in is replaced
					// with 8.
					length = 8;
					decimalCount = 0;
					break;
				case AbapType.Time:
					resultType = ResultType.Time;
					// An ABAP time is always 6 characters, so the length passed in is replaced
					// with 6.
					length = 6;
					decimalCount = 0;
					break;
				// This branch keeps the decimal count passed in, because packed numbers carry
				// their own scale.
				case AbapType.PackedNumber:
				case AbapType.DecimalTimeStampSeconds:
					resultType = ResultType.Decimal;
					break;
				case AbapType.DecimalTimeStampTicks:
					// Tick-based timestamps are always stored with 7 fractional digits, regardless
					// of the caller's value.
					decimalCount = 7;
					resultType = ResultType.Decimal;
					break;
				case AbapType.FourByteInteger:
					resultType = ResultType.Int;
					length = 0;
					decimalCount = 0;
					break;
				case AbapType.TwoByteInteger:
					resultType = ResultType.Short;
					length = 0;
					decimalCount = 0;
					break;
				case AbapType.OneByteInteger:
					resultType = ResultType.Byte;
					length = 0;
					decimalCount = 0;
					break;
				case AbapType.FloatingPoint:
					resultType = ResultType.Double;
					length = 0;
					decimalCount = 0;
					break;
				case AbapType.ByteSequence:
					resultType = ResultType.ByteArrayLengthExact;
					decimalCount = 0;
					break;
				case AbapType.CharacterStringOfVariableLength:
					decimalCount = 0;
					// A length of 0 marks a variable-length string with no bound. For example,
					// length 0 gives UnlimitedString, while length 255 gives StringLengthMax with
					// length 255.
					resultType = length == 0 ? ResultType.UnlimitedString : ResultType.StringLengthMax;
					break;
				case AbapType.ByteSequenceOfVariableLength:
				case AbapType.GeometryEwkb:
					decimalCount = 0;
					// The same length-0 rule applies to byte sequences: 0 gives
					// UnlimitedByteArray, and any other length gives ByteArrayLengthMax.
					resultType = length == 0 ? ResultType.UnlimitedByteArray : ResultType.ByteArrayLengthMax;
					break;
				case AbapType.EightByteInteger:
					resultType = ResultType.Long;
					length = 0;
					decimalCount = 0;
					break;
				case AbapType.NativeTimeStamp:
					resultType = ResultType.NativeTimeStamp;
					length = 0;
					decimalCount = 0;
					break;
				case AbapType.DecimalFloatingPoint16:
				case AbapType.DecimalFloatingPoint34:
					// Decimal floating-point values are passed through as a fixed-length byte
					// array of the given length rather than as a number.
					resultType = ResultType.ByteArrayLengthExact;
					decimalCount = 0;
					break;
				// Any ABAP type not listed above is rejected, so supporting a new type requires
				// adding a branch here.
				default:
					throw new ArgumentException(abapType.ToString() + " not supported", nameof(abapType));
			}
			// Columns from this factory never carry a function name; use With(string) to add one.
			return new ResultColumn(columnNameConverter, name, description, namePrefix, String.Empty, resultType, length, decimalCount, isPrimaryKey, isEncrypted, isSurrogateKey);
		}

		/// <summary>
		/// Creates a new instance for a column that will hold the record's surrogate key. 
		/// </summary>
		public static ResultColumn NewSurrogateKey(ColumnNameConverter columnNameConverter, string namePrefix) 
			=> New(columnNameConverter, "THEO_SURR_KEY", "Surrogate Key system generated column", namePrefix, AbapType.EightByteInteger, 32, 0, true, false, true);

		/// <summary>
		/// Calls <see cref="New(ColumnNameConverter, string, string, string, AbapType, int, int, bool)"/> with 
		/// (<paramref name="name"/>, <paramref name="description"/>, <paramref name="namePrefix"/>, <paramref name="abapType"/>, <paramref name="length"/>, 
		/// <paramref name="decimalCount"/>, <paramref name="isPrimaryKey"/>, <c>false</c>, <c>false</c>.
		/// </summary>
		public static ResultColumn New(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, AbapType abapType, int length, int decimalCount)
			=> New(columnNameConverter, name, description, namePrefix, abapType, length, decimalCount, false, false, false);

		/// <summary>
		/// Calls <see cref="New(ColumnNameConverter, string, string, string, AbapType, int, int, bool)"/> with 
		/// (<c>abapColumn.Name</c>, <c>abapColumn.Description</c>, <paramref name="namePrefix"/>, <c>abapColumn.Type</c>, <c>abapColumn.Length</c>, 
		/// <c>abapColumn.DecimalCount</c>, <c>abapColumn.IsPrimaryKey</c>, false, <c>abapColumn.ForeignKey</c>).
		/// </summary>
		public static ResultColumn New(ColumnNameConverter columnNameConverter, AbapColumn abapColumn, string namePrefix, string technicalName)
			=> New(columnNameConverter, technicalName, abapColumn.Description, namePrefix, abapColumn.AbapType, abapColumn.Length, abapColumn.DecimalCount, abapColumn.IsPrimaryKey, false, false);

		/// <summary>
		/// Calls <see cref="New(ColumnNameConverter, AbapColumn, string, string)">(<paramref name="columnNameConverter"/>, <paramref name="abapColumn"/>, <paramref name="namePrefix"/>, <c>abapColumn.Name</c>)</see>
		/// </summary>
		public static ResultColumn New(ColumnNameConverter columnNameConverter, AbapColumn abapColumn, string namePrefix) => New(columnNameConverter, abapColumn, namePrefix, abapColumn.Name);

		/// <summary>
		/// Creates a new instance for a string column (type <see cref="ResultType.StringLengthMax"/>).
		/// </summary>
		public static ResultColumn NewStringLengthMax(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, int length, bool isPrimaryKey)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, String.Empty, ResultType.StringLengthMax, length, 0, isPrimaryKey, false, false);

		/// <summary>
		/// Creates a new instance for an int column (type <see cref="ResultType.Int"/>).
		/// </summary>
		public static ResultColumn NewInt(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, bool isPrimaryKey)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, String.Empty, ResultType.Int, 0, 0, isPrimaryKey, false, false);


		/// <summary>
		/// Creates a new instance for an int column (type <see cref="ResultType.Int"/>).
		/// </summary>
		public static ResultColumn NewInt(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, string functionName)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, functionName, ResultType.Int, 0, 0, false, false, false);

		/// <summary>
		/// Creates a new instance for an int column (type <see cref="ResultType.Int"/>).
		/// </summary>
		public static ResultColumn NewInt(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, String.Empty, ResultType.Int, 0, 0, false, false, false);

		/// <summary>
		/// Creates a new instance for a date column (type <see cref="ResultType.Date"/>).
		/// </summary>
		public static ResultColumn NewDate(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, String.Empty, ResultType.Date, 8, 0, false, false, false);

		/// <summary>
		/// Creates a new instance for a double column (type <see cref="ResultType.Double"/>).
		/// </summary>
		public static ResultColumn NewDouble(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, string functionName)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, functionName, ResultType.Double, 0, 0, false, false, false);

		/// <summary>
		/// Creates a new instance for a decimal column (type <see cref="ResultType.Decimal"/>) that will show amounts in the same decimal count as shown in SAP for 
		/// columns of type FLTP (length 18, decimal count 2).
		/// </summary>
		public static ResultColumn NewCurrencyAdjustedDecimals(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, int length, bool isPrimaryKey)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, String.Empty, ResultType.Decimal, checked(length + 4), 4, isPrimaryKey, false, false);

		/// <summary>
		/// Creates a new instance for a decimal column (type <see cref="ResultType.Decimal"/>).
		/// </summary>
		public static ResultColumn NewDecimal(ColumnNameConverter columnNameConverter, string name, string description, string namePrefix, int length, int decimalCount, bool isPrimaryKey)
			=> new ResultColumn(columnNameConverter, name, description, namePrefix, String.Empty, ResultType.Decimal, length, decimalCount, isPrimaryKey, false, false);

		/// <inheritdoc/>
		public override void WriteJsonFields(JsonWriter writer)
		{
			base.WriteJsonFields(writer);
			// The name written here is the converted display name, not the technical name.
			// ReferenceField, ReferenceTable and IsSurrogateKey are not written.
			writer.Write("name", this.Name);
			writer.Write("description", this.Description);
			writer.Write("length", this.Length);
			writer.Write("resultType", this.ResultType);
			writer.Write("decimalsCount", this.DecimalsCount);
			writer.Write("isPrimaryKey", this.IsPrimaryKey);
			writer.Write("isEncrypted", this.IsEncrypted);
		}
	}
}
