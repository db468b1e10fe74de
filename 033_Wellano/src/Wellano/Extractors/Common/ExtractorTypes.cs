using System;
using System.Collections.Generic;
using System.Threading;
using ERPConnect;
using Wellano.Logging;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Unit of <see cref="AbapColumn.Length"/>.
	/// </summary>
	internal enum LengthUnit
	{
		None,
		Byte,
		Character,
		Digit,
	}

	/// <summary>
	/// How result columns are named.
	/// </summary>
	internal enum ColumnNameStyle
	{
		Code,
		PrefixedCode,
		CodeAndText,
		TextAndCode,
		Text,
	}

	/// <summary>
	/// The .NET form a result column delivers its values in.
	/// </summary>
	internal enum ResultType
	{
		RawString,
		UnlimitedString,
		StringLengthMax,
		NumericString,
		Date,
		Time,
		RawIntDateTime,
		Byte,
		Short,
		Int,
		Long,
		Double,
		Decimal,
		RawByteArray,
		ByteArrayLengthExact,
		ByteArrayLengthMax,
		UnlimitedByteArray,
		NativeTimeStamp,
		ViewMargin,
	}

	/// <summary>
	/// A block of extracted rows.
	/// </summary>
	internal interface IResultTable
	{
		int ColumnsCount { get; }
		int RowsCount { get; }
		int? SelectedRowIndex { get; set; }
		object GetValue(int columnIndex);
		IResultTable ShallowCopy();
	}

	/// <summary>
	/// A result whose columns are also found by name.
	/// </summary>
	internal interface IResultTableNamedColumns : IResultTable
	{
		object GetValue(string columnName);
	}

	/// <summary>
	/// What an extraction reads; it creates the extractor that runs it.
	/// </summary>
	internal interface IExtractionDefinition
	{
		IExtractor NewExtractor(IR3Connection connection);
	}

	/// <summary>
	/// Runs an extraction and hands each result block to the caller.
	/// </summary>
	internal interface IExtractor
	{
		void Run(Action<IResultTable> processResult, ILog logger);
		void Run(Action<IResultTable> processResult, ILog logger, CancellationToken cancellationToken);
		void Finish(bool success, ILog logger);
	}

}

namespace Wellano.Extractors.Conversion
{
	/// <summary>
	/// A column whose amounts refer to a currency or unit column.
	/// </summary>
	internal interface IReferencedField
	{
		string Name { get; }
		string CreateGuiReferenceHint();
	}

	/// <summary>
	/// Turns a column name into the form the target needs.
	/// </summary>
	internal abstract class NameConverter
	{
		public abstract string Convert(string name);
	}
}

namespace Wellano.Extractors.Table
{
	internal enum WhereTokenType
	{
		Other,
		StringLiteral,
		InKeyword,
	}

	internal enum JoinOperator
	{
		Inner,
		LeftOuter,
	}

	internal enum IndexDirection
	{
		None,
		Ascending,
		Descending,
	}

	internal enum AggregateFunction
	{
		None,
		AVG,
		COUNT,
		MAX,
		MIN,
		SUM,
	}
}
