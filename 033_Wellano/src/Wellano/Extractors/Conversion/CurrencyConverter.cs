/*
 * Scales decimal currency values by each currency's decimal count, which is read from the SAP
 * table TCURX. Create marks the fields to convert and records, for each, the column index of its
 * currency key field. It also loads a map from currency key to a power-of-ten factor. WrapResult
 * then wraps a result table: GetValue on a marked column reads the currency key from the same row
 * and multiplies or divides the value by that factor. Create must run first, because WrapResult
 * throws on a null converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Wellano.Logging;

namespace Wellano.Extractors.Conversion
{
	/// <summary>
	/// IResultTable with adjusted decimals according to CURRDEC flags
	/// </summary>
	internal class CurrencyConversionResult : Wellano.Extractors.Common.IResultTable
	{
		private readonly Wellano.Extractors.Common.IResultTable inner;
		private readonly Conversion.CurrencyConverter converter;
		/// <summary>
		/// Both arrays are indexed by column position and run parallel to the field list given to
		/// Create. A reference index is only read where the enabled flag is set.
		/// </summary>
		private readonly bool[] conversionEnabledMap;
		private readonly int[] referenceFieldIndexMap;

		public int ColumnsCount { get => inner.ColumnsCount; }

		public int RowsCount { get => inner.RowsCount; }

		/// <summary>
		/// The selection is forwarded, so the key column read in GetValue comes from the same row
		/// as the value.
		/// </summary>
		public int? SelectedRowIndex { get => inner.SelectedRowIndex; set => inner.SelectedRowIndex = value; }

		public CurrencyConversionResult(Extractors.Common.IResultTable inner, CurrencyConverter converter, bool[] conversionEnabledMap, int[] referenceFieldIndexMap)
		{
			this.inner = inner;
			this.converter = converter;
			this.conversionEnabledMap = conversionEnabledMap;
			this.referenceFieldIndexMap = referenceFieldIndexMap;
		}

		public object GetValue(int columnIndex)
		{
			object value = inner.GetValue(columnIndex);
			// Unmarked columns pass through unchanged. A marked column's value must be a decimal,
			// and its reference column must hold a string currency key.
			if (!conversionEnabledMap[columnIndex]) { return value; }

			int valueRefColumn = referenceFieldIndexMap[columnIndex];
			var key = (string)inner.GetValue(valueRefColumn);
			return converter.Convert((decimal)value, key);
		}

		public Common.IResultTable ShallowCopy()
		{
			// Only the inner table is copied; the converter and both maps are shared between
			// copies.
			return new CurrencyConversionResult(inner.ShallowCopy(), converter, conversionEnabledMap, referenceFieldIndexMap);
		}
	}

	/// <summary>
	/// Decimal value conversion for currency fields
	/// </summary>
	internal sealed class CurrencyConverter
	{
		/// <summary>
		/// Maps a currency key to (multiply, factor). Currencies with exactly two decimals get no
		/// entry, so Convert returns their values unchanged.
		/// </summary>
		private readonly Dictionary<string, Tuple<bool, long>> currencyFactorMap;
		private readonly bool[] conversionEnabledMap;
		private readonly int[] referenceFieldIndexMap;

		public CurrencyConverter(
			Dictionary<string, Tuple<bool, long>> currencyFactorMap,
			bool[] conversionEnabledMap,
			int[] referenceFieldIndexMap
		)
		{
			this.currencyFactorMap = currencyFactorMap;
			this.conversionEnabledMap = conversionEnabledMap;
			this.referenceFieldIndexMap = referenceFieldIndexMap;
		}

		public decimal Convert(decimal value, string key)
		{
			if (!currencyFactorMap.ContainsKey(key))
			{
				return value;
			}

			var currdecInfo = currencyFactorMap[key];
			// Example: CURRDEC 0 gives (true, 100), so 12.34 becomes 1234. CURRDEC 3 gives (false,
			// 10), so 12.34 becomes 1.234.
			if (currdecInfo.Item1)
			{
				return value * currdecInfo.Item2;
			}
			else
			{
				return value / currdecInfo.Item2;
			}
		}

		private static Dictionary<string, Tuple<bool, long>> CreateFactorMapFromConnection(ERPConnect.IR3Connection connection, ILog logger)
		{
			logger?.WithSource(nameof(CurrencyConverter)).Debug($"Retrieving SAP currency information");
			var currencyReader = new ERPConnect.Utils.ReadTable(connection) { TableName = "TCURX" };
			currencyReader.AddField("CURRKEY");
			currencyReader.AddField("CURRDEC");
			currencyReader.Run();
			// One entry per TCURX row at most, so the row count serves as the initial capacity.
			var currencyFactorMap = new Dictionary<string, Tuple<bool, long>>(currencyReader.Result.Rows.Count);
			foreach (System.Data.DataRow row in currencyReader.Result.Rows)
			{
				var currencyKey = (string)row["CURRKEY"];
				var decimalDigitCount = ERPConnect.AbapString.ParseUnsignedInteger((string)row["CURRDEC"]);
				if (0 > decimalDigitCount)
				{
					throw new InvalidDataException("Cannot have negative decimals count");
				}
				else if (2 == decimalDigitCount)
				{
					continue;
				}
				// The factor is ten raised to the distance from two decimals. The flag records
				// whether the currency has fewer than two decimals, which selects multiplication
				// in Convert.
				int numDigitDiff = Math.Abs(2 - decimalDigitCount);
				long factor = (long)Math.Pow(10, numDigitDiff);
				currencyFactorMap.Add(currencyKey, new Tuple<bool, long>(2 > decimalDigitCount, factor));
			}

			return currencyFactorMap;
		}

		public static CurrencyConverter Create<T>(
			ERPConnect.IR3Connection connection,
			IList<T> fields,
			Predicate<T> shouldConvert,
			Func<T, int?> getCurrencyKeyFieldIndex,
			ILog logger
		) where T : IReferencedField
		{
			var conversionEnabledMap = new bool[fields.Count];
			var referenceFieldIndexMap = new int[fields.Count];
			for (int i = 0; i < fields.Count; ++i)
			{
				var field = fields[i];
				if (shouldConvert(field))
				{
					conversionEnabledMap[i] = true;
					// If a field to convert has a currency key field that cannot be resolved,
					// initialization stops with an exception naming the field and its GUI hint.
					referenceFieldIndexMap[i] = getCurrencyKeyFieldIndex(field) ?? throw new InvalidOperationException(
						"Cannot initialize currency conversion because the reference field for field '" +
						field.Name + "' (" + field.CreateGuiReferenceHint() + ") was not found");
				}
			}
			// Finding no currency fields only logs a warning; TCURX is still read afterwards.
			if (conversionEnabledMap.All(f => !f)) { logger?.WithSource(nameof(CurrencyConverter)).Warn($"No currency fields found"); }
			var currencyFactorMap = CreateFactorMapFromConnection(connection, logger);
			return new CurrencyConverter(currencyFactorMap, conversionEnabledMap, referenceFieldIndexMap);
		}

		/// <summary>
		/// Wraps a result table with currency conversion support
		/// </summary>
		/// <param name="instance">The currency conversion helper instance</param>
		/// <param name="resultTable">The result table to wrap</param>
		/// <returns>The wrapped result table</returns>
		public static Common.IResultTable WrapResult(CurrencyConverter instance, Common.IResultTable resultTable)
		{
			if (null == instance) { throw new InvalidOperationException("Currency conversion is not initialized"); }
			return new CurrencyConversionResult(resultTable, instance, instance.conversionEnabledMap, instance.referenceFieldIndexMap);
		}
	} // class CurrencyConverter
}
