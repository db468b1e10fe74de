using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Wellano.Extractors.Table {
	/// <summary>
	/// IResultTable for RfcReadTables's data rows
	/// </summary>
	/// <remarks>
	/// DATA.ItemN
	///  1..offset[0]+length[0]     -- column 1 (string, without trailing spaces)
	///  offset[0]+1..offset[1]     -- column 2 (string)
	///  offset[1]+1..offset[n]     -- column 3 (string)
	///  offset[n-1]+1..offset[n+1] -- column n+1 (where necessary: padding)
	///  </remarks>
	internal sealed class RfcReadTableResult : Wellano.Extractors.Common.IResultTableNamedColumns
	{
		/// <summary>
		/// Byte offsets and lengths per column, already scaled for two-byte unicode.
		/// </summary>
		private readonly int[] columnOffsets;
		private readonly int[] columnLengths;
		private readonly ERPConnect.AbapType[] abapTypes;
		private readonly System.Text.Encoding encoding;
		private readonly bool isUnicode;
		private Common.ColumnNameToIndexConverter columnNameToIndexConverter;
		private ERPConnect.RFCStructureCollection rfcRows;
		private int? selectedRowIndex;
		private byte[] selectedRow;

		/// <summary>
		/// Gets the number of columns in this result
		/// </summary>
		public int ColumnsCount { get; }

		/// <summary>
		/// Gets the number of rows in this result
		/// </summary>
		public int RowsCount { get; private set; }

		/// <summary>
		/// Gets or sets the index of the currently processed row
		/// </summary>
		public int? SelectedRowIndex
		{
			get
			{ return selectedRowIndex; }
			set
			{
				if (value is int index)
				{
					// Selecting a row copies its raw bytes once, so later value reads only slice
					// that buffer.
					if (0 > index || RowsCount <= index) { throw new ArgumentOutOfRangeException(nameof(value)); }
					selectedRowIndex = index;
					selectedRow = (byte[])rfcRows[index][0];
				}
				else
				{ selectedRowIndex = null; selectedRow = null; }
			}
		}

		/// <summary>
		/// Shares the layout arrays and converter; only the row state is separate.
		/// </summary>
		private RfcReadTableResult(RfcReadTableResult rrtr)
		{
			this.rfcRows = rrtr.rfcRows;
			// isUnicode is not copied, so GetTruncatedFields must only be called on an instance
			// from the public constructor.
			this.RowsCount = rfcRows?.Count ?? 0;
			this.columnOffsets = rrtr.columnOffsets;
			this.columnLengths = rrtr.columnLengths;
			this.abapTypes = rrtr.abapTypes;
			this.encoding = rrtr.encoding;
			this.ColumnsCount = rrtr.ColumnsCount;
			this.columnNameToIndexConverter = rrtr.columnNameToIndexConverter;
		}

		/// <summary>
		/// Initializes a new instance of this class
		/// </summary>
		/// <param name="fields">RFC result table with field metadata</param>
		/// <param name="encoding">Encoding of the table contents</param>
		internal RfcReadTableResult(ERPConnect.RFCTable fields, Encoding encoding)
		{
			if (null == fields) { throw new ArgumentNullException(nameof(fields)); }
			this.encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
			var frows = fields.Rows;
			var n = frows.Count;
			// if fields is empty, the query returned a table with more than 999 fields (which is not possible due to system limitations)
			if (0 >= n) { throw new ArgumentOutOfRangeException(nameof(fields), "fields table must contain at least one row"); }
			this.columnNameToIndexConverter = new Wellano.Extractors.Common.ColumnNameToIndexConverter();
			var columnNames = new List<string>();
			foreach (var row in frows)
			{ columnNames.Add(row["FIELDNAME"].ToString()); }
			this.columnNameToIndexConverter.Initialize(columnNames);
			this.columnLengths = new int[n];
			this.columnOffsets = new int[n];
			this.abapTypes = new ERPConnect.AbapType[n];
			// Read table strings returned are padded with trailing spaces, doesn't matter whether we
			// are using unicode or non-unicode.
			// Transformation: append to our Chr / Num / ... types the ability to hold trailing
			// spaces/zeros/... as necessary to fill the destination type in R/3.
			int nFactor;
			{
				var cp = encoding.CodePage;
				// Code pages 1200 and 1201 are UTF-16 little and big endian, two bytes per
				// character.
				isUnicode = (1200 == cp || 1201 == cp);
				nFactor = isUnicode ? 2 : 1;
				// iterate fields, compute offsets and lengths
				for (int i = 0; n > i; ++i)
				{
					var row = frows[i];
					// Server offsets and lengths count characters; e.g. offset 10 and length 8
					// become bytes 20 and 16 under UTF-16.
					this.columnOffsets[i] = (int)ERPConnect.AbapString.ParseSignedInteger((string)row["OFFSET"]) * nFactor;
					this.columnLengths[i] = (int)ERPConnect.AbapString.ParseSignedInteger((string)row["LENGTH"]) * nFactor;
					this.abapTypes[i] = Common.AbapColumn.FromAbapTypeId((string)row["TYPE"]);
				}
				this.ColumnsCount = columnOffsets.Length;
			}
		}

		/// <summary>
		/// Assumes fields are in the same order as the FIELDS rows and no more numerous than them.
		/// </summary>
		internal IEnumerable<TableField> GetTruncatedFields(IList<TableField> fields)
		{
			var n = fields.Count;
			var nFactor = isUnicode ? 2 : 1;
			for (var i = 0; n > i; ++i)
			{
				var field = fields[i];
				var neededLength = field.StringLength * nFactor;
				var offeredLength = columnLengths[i];
				if (neededLength > offeredLength)
				{ yield return field; }
			}
		}
		/// <summary>
		/// Sets the RFC rows
		/// </summary>
		/// <param name="rows">The rows</param>
		/// <remarks>Resets the SelectedRowIndex</remarks>
		internal void SetRfcRows(ERPConnect.RFCStructureCollection rows)
		{
			// Clears the selection, since an index into the old rows could be out of range in the
			// new ones.
			this. rfcRows = rows ?? throw new ArgumentNullException(nameof(rows));
			RowsCount = this.rfcRows.Count;
			selectedRow = null;
			selectedRowIndex = null;
		}

		/// <summary>
		/// Gets the raw (IResultTable interface compliant) string value from the current row, unparsed
		/// </summary>
		/// <param name="columnIndex">The column index</param>
		/// <returns>The (string) value</returns>
		internal string GetValueRaw(int columnIndex)
		{
			if (!selectedRowIndex.HasValue) { throw new InvalidOperationException("No row selected"); }
			if (0 > columnIndex || ColumnsCount <= columnIndex) { throw new ArgumentOutOfRangeException(nameof(columnIndex), columnIndex, null); }
			try
			{
				// strings are returned filled to up to the column size, with trailing spaces
				return this.encoding.GetString(selectedRow, columnOffsets[columnIndex], columnLengths[columnIndex])?.TrimEnd(' ');
			}
			catch (Exception ex)
			{
				throw new Common.ValueAccessException(columnIndex, selectedRowIndex.Value, ex);
			}
		}

		/// <summary>
		/// Gets the (string) value from the current row
		/// </summary>
		/// <param name="columnIndex">The column index</param>
		/// <returns>The (string) value</returns>
		public object GetValue(int columnIndex)
		{
			// Parsing uses the ABAP type from FIELDS, so numeric and date columns come back typed
			// rather than as strings.
			string value = GetValueRaw(columnIndex);  // can throw ArgumentOutOfRangeException and InvalidOperationException
			try
			{
				return ERPConnect.AbapString.Parse(value, abapTypes[columnIndex]);
			}
			catch (Exception ex)
			{
				throw new Common.ValueAccessException(columnIndex, selectedRowIndex.Value, value, ex);
			}
		}

		/// <summary>
		/// Gets the (string) value from the current row
		/// </summary>
		/// <param name="columnName">The column name</param>
		/// <returns>The value</returns>
		public object GetValue(string columnName) => GetValue(this.columnNameToIndexConverter.Convert(columnName));

		/// <summary>
		/// Gets a shallow copy
		/// </summary>
		public RfcReadTableResult ShallowCopy() => new RfcReadTableResult(this);
		Wellano.Extractors.Common.IResultTable Wellano.Extractors.Common.IResultTable.ShallowCopy() => ShallowCopy();
	} // class RfcReadTableResult
} // namespace Wellano.Extractors.Table
