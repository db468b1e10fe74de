/*
 * Describes the RFC_READ_TABLE family of function modules and runs table extractions through them
 * in packages. TryAddSignature builds a signature only for known module names.
 * CheckAndFixSignature validates an existing signature and retypes the data column to BYTE, so
 * rows arrive as raw bytes. The extractor fills QUERY_TABLE, ROWCOUNT, ROWSKIPS, FIELDS and
 * OPTIONS, then calls the module repeatedly and advances ROWSKIPS by the rows received. Each
 * package is decoded through an RfcReadTableResult, built once from the returned FIELDS and
 * shallow-copied per package, optionally wrapped for currency conversion, and handed to
 * processResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Wellano.Extractors.Table
{
	/// <summary>
	/// Table function for the RFC_READ_TABLE2 function modules
	/// </summary>
	internal sealed class RfcReadTable2Function : RfcReadTableBaseFunction
	{
		public RfcReadTable2Function(bool isUnicode) : base(isUnicode) { }

		/// <summary>
		/// The module reports in its OUT_TABLE import which TBLOUT table it filled, so this is only
		/// meaningful after Execute.
		/// </summary>
		internal override string OutTableName
		{
			get { return (string)RfcFunction.Imports["OUT_TABLE"].ParamValue; }
		}
		private static string GetTableName(int width)
		{
			// Example: width 512 gives TBLOUT512.
			return FormattableString.Invariant($"TBLOUT{width}");
		}

		protected override bool TryAddSignature(ERPConnect.RFCFunction rfcFunction)
		{
			// Only the two READ_TABLE2 module names get a signature; any other name, or null, is
			// declined.
			switch (rfcFunction?.Name)
			{
				case "/SAPDS/RFC_READ_TABLE2":
				case "/BODS/RFC_READ_TABLE2":
					break;
				default:
					return false;
			}

			// The common parameters go in first; OUT_TABLE and the width-specific output tables
			// are added on top.
			if (!base.TryAddSignature(rfcFunction)) { return false; }
			rfcFunction.Imports.Add("OUT_TABLE", ERPConnect.RFCTYPE.CHAR, 30 * LengthFactor);
			// One output table per entry of OutputWidths, from TBLOUT128 to TBLOUT30000.
			foreach (var width in OutputWidths)
			{
				rfcFunction.Tables.Add(new ERPConnect.RFCTable(
					GetTableName(width),
					CreateDataColumns(width)
				));
			}
			return true;
		}

		protected override bool CheckAndFixSignature(ERPConnect.RFCFunction rfcFunction)
		{
			if (!base.CheckAndFixSignature(rfcFunction)) { return false; }
			if (!rfcFunction.Imports.Contains("OUT_TABLE")) { return false; }
			var tables = rfcFunction.Tables;
			// Every expected table is checked before any is modified, so a rejected signature is
			// left unchanged.
			foreach (var width in OutputWidths)
			{ if (!tables.Contains(GetTableName(width))) { return false; } }
			foreach (var width in OutputWidths)
			{ tables[GetTableName(width)].Columns[0].Type = ERPConnect.RFCTYPE.BYTE; }
			return true;
		}

		private static readonly int[] OutputWidths = { 128, 512, 2048, 8192, 30000 };
	}

	/// <summary>
	/// Abstract base class for RFC_READ_TABLE-like functions
	/// </summary>
	internal abstract class RfcReadTableBaseFunction : TableFunction
	{
		/// <summary>
		/// The name of the RFC table that has the data rows
		/// </summary>
		internal abstract string OutTableName { get; }

		/// <summary>
		/// Gets or sets whether fields metadata should be updated
		/// </summary>
		internal bool UpdatesMetadata { get; set; }

		/// <summary>
		/// Initializes a new instance of this class
		/// </summary>
		protected RfcReadTableBaseFunction(bool isUnicode) : base(isUnicode) { }

		/// <summary>
		/// Adds signature elements for RfcReadTable
		/// </summary>
		/// <param name="rfcFunction">The RfcFunction to add the signature to</param>
		protected override bool TryAddSignature(ERPConnect.RFCFunction rfcFunction)
		{
			// These three exports, plus the OPTIONS and FIELDS tables, are exactly what
			// CheckAndFixSignature later requires.
			rfcFunction.Exports.Add("QUERY_TABLE", ERPConnect.RFCTYPE.CHAR, 30 * LengthFactor);
			rfcFunction.Exports.Add("ROWSKIPS", ERPConnect.RFCTYPE.INT);
			rfcFunction.Exports.Add("ROWCOUNT", ERPConnect.RFCTYPE.INT);
			rfcFunction.Tables.Add(new ERPConnect.RFCTable("OPTIONS", CreateRfcDbOpts()));
			var columns = new ERPConnect.RFCTableColumnCollection
			{
				{ "FIELDNAME", 30 * LengthFactor, ERPConnect.RFCTYPE.CHAR },
				{ "OFFSET", 6 * LengthFactor, ERPConnect.RFCTYPE.NUM },
				{ "LENGTH", 6 * LengthFactor, ERPConnect.RFCTYPE.NUM },
				{ "TYPE", LengthFactor, ERPConnect.RFCTYPE.CHAR },
				{ "FIELDTEXT", 60 * LengthFactor, ERPConnect.RFCTYPE.CHAR },
			};
			// CheckAndFixSignature accepts a FIELDS table only with exactly these five columns.
			rfcFunction.Tables.Add(new ERPConnect.RFCTable("FIELDS", columns));
			return true;
		}

		protected override bool CheckAndFixSignature(ERPConnect.RFCFunction rfcFunction)
		{
			// A missing function or missing collection yields false rather than an exception.
			return null != rfcFunction
				&& null != rfcFunction.Exports
				&& null != rfcFunction.Tables
				&& rfcFunction.Exports.Contains("QUERY_TABLE")
				&& rfcFunction.Exports.Contains("ROWSKIPS")
				&& rfcFunction.Exports.Contains("ROWCOUNT")
				&& rfcFunction.Tables.Contains("OPTIONS")
				&& rfcFunction.Tables.Contains("FIELDS")
				&& 5 == rfcFunction.Tables["FIELDS"].Columns.Count
			;
		}

		/// <summary>
		/// Creates an extractor instance using this RfcFunctionSignaturePair instance
		/// </summary>
		internal override Wellano.Extractors.Common.ExtractorBase<TableExtractionDefinition> NewExtractor(ERPConnect.IR3Connection connection, TableExtractionDefinition definition)
		{
			// Both function variants share this single extractor type.
			return new RfcReadTableExtractor(connection, definition, this);
		}

		/// <summary>
		/// Sets selected fields to RfcFunction
		/// </summary>
		internal override void SelectFields(IEnumerable<TableField> selection)
		{
			var fields = RfcFunction.Tables["FIELDS"].Rows;
			// FIELDS is rebuilt from scratch on every call, so repeated calls for later packages
			// do not accumulate rows.
			fields.Clear();
			int offset = 0;
			if (null != selection)
			{
				foreach (var field in selection)
				{
					var structure = fields.Add();
					structure["FIELDNAME"] = field.Name;
					// Offsets accumulate in selection order: string lengths 10 and 18 give offsets
					// 0 and 10. The checked addition throws OverflowException instead of wrapping.
					structure["OFFSET"] = offset;
					int length = Common.AbapColumn.ToStringLength(field.AbapType, field.Length, field.DecimalCount);
					structure["LENGTH"] = length;
					checked { offset += length; }
					// Types with no ABAP type id are sent as a blank.
					structure["TYPE"] = Common.AbapColumn.ToAbapTypeId(field.AbapType) ?? ' ';
				}
			}
			// An empty selection is allowed only when metadata updating is on.
			if (!fields.Any() && !UpdatesMetadata) { throw new InvalidOperationException("no fields selected"); }
		}

		internal override void SetWhereClause(string where)
		{
			AppendDbOptions(RfcFunction.Tables["OPTIONS"].Rows, where);
		}
	}

	/// <summary>
	/// Extractor using RFC_READ_TABLE (1 or 2) function module
	/// </summary>
	internal sealed class RfcReadTableExtractor : Wellano.Extractors.Common.ExtractorBase<TableExtractionDefinition>
	{
		/// <summary>
		/// The function wrapper is shared state: Run sets its UpdatesMetadata and rewrites its
		/// FIELDS and OPTIONS.
		/// </summary>
		private readonly RfcReadTableBaseFunction tableFunction;
		/// <summary>
		/// Only set when currency decimals are adjusted; WrapResult throws if it is still null.
		/// </summary>
		private Conversion.CurrencyConverter currencyConverter;

		/// <summary>
		/// Gets the log source
		/// </summary>
		protected override string LogSource { get { return "RfcReadTableExtractor"; } }

		/// <summary>
		/// Initialize a new instance of this class
		/// </summary>
		/// <param name="connection">RFC connection</param>
		/// <param name="definition">Extraction definition</param>
		/// <param name="tableFunction">The table function to run</param>
		internal RfcReadTableExtractor(ERPConnect.IR3Connection connection, TableExtractionDefinition definition, RfcReadTableBaseFunction tableFunction)
			: base(connection, definition)
		{
			this.tableFunction = tableFunction ?? throw new ArgumentNullException(nameof(tableFunction));
		}

		private void GetFields(ERPConnect.RFCFunction readTableFunction)
		{
			var fieldsTable = readTableFunction.Tables["FIELDS"].Rows;
			int newFieldsCount = fieldsTable.Count;
			var table = Definition.GetSingleTable();
			var fields = table.Fields;
			if (null == fields)
			{
				// With no fields defined yet, one field is created per returned FIELDS row, in the
				// same order.
				fields = new Wellano.Common.NamedList<TableField>(newFieldsCount);
				for (int i = 0; i < newFieldsCount; ++i)
				{
					var field = new TableField(table);
					field.UpdateFromRfcDbFld(fieldsTable[i]);
					fields.Add(field);
				}
				table.Fields = fields;
			}
			else
			{
				// The loop runs over the selected fields, which FIELDS holds in the same order;
				// with no selection it runs over all defined fields.
				var selectedFields = table.GetSelectedFields().ToList();
				var targetFields = 0 < selectedFields.Count ? selectedFields : fields.ToList();
				var fieldsCount = targetFields.Count;
				for (int i = 0; i < fieldsCount; ++i)
				{
					targetFields[i].UpdateFromRfcDbFld(fieldsTable[i]);
				}
			}
		}

		/// <summary>
		/// Reference indexes are positions within the selected fields of the same table, matching
		/// result column order because SelectFields writes FIELDS in selection order. A reference
		/// to another table, or to an unselected field, gives null, and Create then throws.
		/// </summary>
		private void InitializeCurrencyConversion()
		{
			Log(Wellano.Logging.LogLevel.Info, "Initializing currency conversion");
			var table = Definition.GetSingleTable();
			var fields = new Wellano.Common.NamedList<TableField>(table.GetSelectedFields());
			this.currencyConverter = Conversion.CurrencyConverter.Create(
				Connection,
				fields,
				shouldConvert: field => field.ShouldConvertCurrency,
				getCurrencyKeyFieldIndex: field => (field.ReferenceTableName == table.Name && fields.TryGetIndex(field.ReferenceFieldName, out int i)) ? (int?)i : null,
				logger: RunLogger?.WithoutSource
			);
		}

		/// <summary>
		/// Runs this extraction
		/// </summary>
		/// <param name="processResult">Must be possible to call with null for side-effects only</param>
		/// <param name="cancellationToken">Token to cancel the extraction</param>
		protected override void Run(Action<Wellano.Extractors.Common.IResultTable> processResult, System.Threading.CancellationToken cancellationToken)
		{
			var readTableFunction = this.tableFunction.RfcFunction;
			Log(Wellano.Logging.LogLevel.Info, $"Starting extraction - using function module {readTableFunction.Name}");
			var connection = this.Connection;
			var encoding = connection.SAPEncodingInfo;
			// Only NWRFC connections with a big-endian SAP encoding take the per-package reapply
			// path further down.
			bool isBigEndian = ERPConnect.ClientProtocol.NWRFC == connection.Protocol && encoding.IsBigEndian;

			var definition = this.Definition;

			if (definition.RunInBackgroundJob)
			{
				// This is only a warning; the extraction still runs directly.
				Log(Wellano.Logging.LogLevel.Warning, "Selected function module does not support running the extraction in background jobs");
			}

			if (Definition.AdjustsCurrencyDecimals)
			{
				// Runs before the main call, because it reads TCURX over the same connection and
				// the converter must exist before the first package is wrapped.
				InitializeCurrencyConversion();
			}

			var tableName = definition.GetSingleTable().Name;
			Log(Wellano.Logging.LogLevel.Info, "Extracting table " + tableName);
			// extraction boundaries given by the user
			int rowLimit = definition.RowLimit;
			int rowOffset = definition.RowOffset;
			// extraction boundaries for one package
			int rowsPerPackage = definition.RowsPerPackage;

			var orderBy = definition.OrderByClause;

			// add parameters for BAPI call
			var exports = readTableFunction.Exports;
			var tables = readTableFunction.Tables;

			exports["QUERY_TABLE"].ParamValue = tableName;
			// The order clause is only applied when the signature has an ORDERBY export, which
			// TryAddSignature adds for Z_XTRACT_IS_TABLE; otherwise it is dropped.
			if (!string.IsNullOrEmpty(orderBy) && exports.Contains("ORDERBY"))
			{
				exports["ORDERBY"].ParamValue = orderBy;
			}
			var rowcountParamm = exports["ROWCOUNT"];
			var rowskipsParam = exports["ROWSKIPS"];
			// Without a package size, the whole row limit is requested in one call. Example: limit
			// 5000 and package size 0 set ROWCOUNT to 5000, and the loop ends after that package.
			rowcountParamm.ParamValue = (0 == rowsPerPackage) ? (object)rowLimit : rowsPerPackage;
			// Must precede SelectFields, which reads this flag to decide whether an empty
			// selection is allowed.
			tableFunction.UpdatesMetadata = definition.UpdatesMetadata;

			var fields = definition.GetSingleTable().GetSelectedFields().ToArray();
			tableFunction.SelectFields(fields);
			string where = string.Empty;
			var whereClause = Definition.WhereClause;
			if (!string.IsNullOrEmpty(whereClause))
			{
				where = whereClause;
			}
			Log(Wellano.Logging.LogLevel.Debug, string.IsNullOrEmpty(where) ? (FormattableString)$"WHERE clause is empty" : $"WHERE {where}");
			tableFunction.SetWhereClause(where);
			// This check runs only after FIELDS and OPTIONS are filled, but still before any call
			// is executed.
			if (fields.Any(f => f.ConversionRoutineEnabled))
			{
				throw new InvalidOperationException("This function module doesn't support conversion routines. "
					+ "Please use Z_THEO_READ_TABLE or /THEO/READ_TABLE.");
			}
			int rowCount = 0;
			int packageCount = 0;
			RfcReadTableResult result = null;
			if (0 != rowLimit)
			{ Log(Wellano.Logging.LogLevel.Warning, string.Format("Extraction is limited to {0:N0} rows in total", rowLimit)); }
			if (0 == rowsPerPackage)
			{ Log(Wellano.Logging.LogLevel.Debug, "Rows per package not set"); }
			while (true) // for each package
			{
				// Example: limit 2500 and package size 1000 fetch 1000 and 1000 rows, then lower
				// ROWCOUNT to 500. That short package ends the loop. With a limit of 2000, the
				// check at the top stops the loop after two full packages.
				if (0 != rowLimit && 0 != rowsPerPackage)
				{
					int rowsToGo = rowLimit - rowCount;
					if (0 >= rowsToGo)
					{
						Log(Wellano.Logging.LogLevel.Warning, string.Format("Reached total limit of {0:N0} rows (stopping to fetch packages)", rowLimit));
						break;
					}
					if (rowsPerPackage > rowsToGo)
					{
						rowcountParamm.ParamValue = rowsToGo;
						Log(Wellano.Logging.LogLevel.Warning, $"Reducing package limit to {rowcountParamm.ParamValue:N0} rows (enforcing total limit of {rowLimit:N0} rows)");
					}
				}

				// Example: user offset 100 and 1000 rows already received give ROWSKIPS 1100.
				rowskipsParam.ParamValue = rowCount + rowOffset;

				// The first package is skipped here because fields and WHERE were already set
				// before the loop.
				if (isBigEndian && 0 < packageCount)
				{
					// BAPIs mangle their translation tables when running within the same CTX handle after endianness changes
					tableFunction.SelectFields(fields);
					tableFunction.SetWhereClause(where);
				}

				// Cancellation is only observed before each call, not during one.
				cancellationToken.ThrowIfCancellationRequested();
				Log(Wellano.Logging.LogLevel.Debug, $"Fetching package #{packageCount + 1:N0} (limit {rowcountParamm.ParamValue:N0}, skip {rowskipsParam.ParamValue:N0})");
				try
				{
					connection.Execute(readTableFunction);
				}
				catch (ERPConnect.ABAPProgramException ex)
				{
					// Known ABAP exception names become clearer errors with the original attached;
					// others are rethrown unchanged.
					switch (ex.ABAPException)
					{
						case "NOT_AUTHORIZED":
							throw new ERPConnect.NotAuthorizedException($"You are not authorized to read table '{tableName}'. Please contact your SAP administrator.", ex);
						case "DATA_BUFFER_EXCEEDED":
							throw new InvalidOperationException("Result is too wide. Please try a different function module or select fewer columns. "
									+ "See online help for details or contact support.", innerException: ex);
						case "TABLE_NOT_AVAILABLE":
							throw new Exception("Table not found on this system", innerException: ex);
						default:
							throw;
					}
				}
				catch (ERPConnect.ABAPRuntimeException ex) when (ex.Description?.Contains("ASSIGN") ?? false)
				{
					throw new InvalidOperationException("Function module crashed. Try a different function module or deselect some columns (e. g. FLTP). "
									+ "See transaction ST22 and online help for details or contact support.", innerException: ex);
				}
				if (0 == packageCount && definition.UpdatesMetadata)
				{
					// Metadata is copied back from FIELDS once, after the first successful call.
					GetFields(readTableFunction);
				}
				// The output table name is read after Execute, since the READ_TABLE2 variant
				// reports it through OUT_TABLE.
				var outTableName = tableFunction.OutTableName;
				var outRfcTable = tables[outTableName];
				var outRfcRows = tables[outTableName].Rows;
				int rowsInPackage = outRfcRows.Count;
				// stop if package is empty
				if (0 == rowsInPackage)
				{
					Log(Wellano.Logging.LogLevel.Debug, "No more data available");
					break;
				}
				Log(Wellano.Logging.LogLevel.Debug, $"Received package #{packageCount + 1:N0} ({rowsInPackage:N0} rows)");

				// write out field names
				// Execute call results in an extraction result with two tables: FIELDS and the table returned
				// Because the ResultTable object is returned by the processResult action, instantiate the
				// object here, and reuse it for each package. For each package, an updated DataRows object
				// is set to the object.
				if (null == result)
				{
					// The column layout comes from the FIELDS table returned by the first call and
					// is reused for every later package.
					result = new RfcReadTableResult(tables["FIELDS"], encoding.GetEncoding());
					var truncatedFields = new System.Text.StringBuilder();
					// Truncation is judged positionally: a selected field is reported when its
					// string length, doubled for UTF-16, exceeds the returned column length.
					foreach (var f in result.GetTruncatedFields(fields))
					{
						truncatedFields.Append(f.Name);
						truncatedFields.Append(',');
					}
					if (0 < truncatedFields.Length)
					{
						// Removes the trailing comma left by the loop.
						truncatedFields.Length -= 1;
						Log(Wellano.Logging.LogLevel.Warning, $"The following columns may contain trunacted values: {truncatedFields}. Please consider using a different function module.");
					}
				}
				// Each package gets its own result object, with its own rows reference and row
				// selection, while sharing the column layout.
				var packageResult = result.ShallowCopy();
				packageResult.SetRfcRows(outRfcRows);
				processResult(definition.AdjustsCurrencyDecimals ? Conversion.CurrencyConverter.WrapResult(currencyConverter, packageResult) : packageResult);
				// The checked addition makes an overflowing total throw instead of wrapping.
				rowCount = checked(rowCount + rowsInPackage);
				// stop if package was not filled
				if ((0 == rowsPerPackage) || (rowsPerPackage > rowsInPackage))
				{
					Log(Wellano.Logging.LogLevel.Debug, "This was the last package");
					break;
				}
				// The output rows are renewed only after processResult has returned for this
				// package.
				outRfcTable.NewRows();
				packageCount = checked(packageCount + 1);
			} // while (true)
			Log(Wellano.Logging.LogLevel.Info, string.Format("Extraction finished - received {0:N0} rows in total", rowCount));
		}
	}

	internal sealed class RfcReadTableFunction : RfcReadTableBaseFunction
	{
		/// <summary>
		/// Unlike the READ_TABLE2 variant, the data table name is fixed.
		/// </summary>
		internal override string OutTableName { get { return "DATA"; } }
		internal RfcReadTableFunction(bool isUnicode) : base(isUnicode) { }

		protected override bool TryAddSignature(ERPConnect.RFCFunction rfcFunction)
		{
			int maxLength;
			switch (rfcFunction?.Name)
			{
				case "RFC_READ_TABLE":
					// maxLength is the data row width passed to CreateDataColumns for the DATA
					// table.
					maxLength = 512; // the function crashes for wider rows
					break;
				case "/SAPDS/RFC_READ_TABLE":
				case "/BODS/RFC_READ_TABLE":
				case "Z_AW_RFC_READ_TABLE":
					maxLength = 2048;
					break;
				case "Z_XTRACT_IS_TABLE":
					maxLength = 8000;
					// ORDERBY is added only for this module, which is what lets Run pass an order
					// clause.
					rfcFunction.Exports.Add("ORDERBY", ERPConnect.RFCTYPE.CHAR, 512 * LengthFactor);
					break;
				default:
					return false;
			}

			if (!base.TryAddSignature(rfcFunction)) { return false; }
			rfcFunction.Tables.Add(new ERPConnect.RFCTable(
				OutTableName,
				CreateDataColumns(maxLength)
			));
			return true;
		}

		protected override bool CheckAndFixSignature(ERPConnect.RFCFunction rfcFunction)
		{
			if (!base.CheckAndFixSignature(rfcFunction)) { return false; }
			if (!rfcFunction.Tables.Contains(OutTableName)) { return false; }
			// The DATA column is retyped to BYTE for the same reason as the TBLOUT tables: rows
			// are decoded by RfcReadTableResult.
			rfcFunction.Tables[OutTableName].Columns[0].Type = ERPConnect.RFCTYPE.BYTE;
			return true;
		}
	}
}
