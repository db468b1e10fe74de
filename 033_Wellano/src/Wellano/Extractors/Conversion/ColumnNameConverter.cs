/*
 * Builds a table column name from a field's technical name and its description, according to the
 * current style. It can prefix a function name, and it passes the result through the optional name
 * converter last.
 */
using System;
using System.Text;

namespace Wellano.Extractors.Conversion {
	/// <summary>
	/// Applies various settings to document table column names
	/// </summary>
	internal class ColumnNameConverter {
		private Extractors.Common.ColumnNameStyle columnNameStyle;
		private readonly char separator;
		private readonly Conversion.NameConverter nameConverter;

		public virtual Common.ColumnNameStyle ColumnNameStyle {
			get => columnNameStyle;
			set => columnNameStyle = value;
		}

		public ColumnNameConverter(Conversion.NameConverter nameConverter, char separator, Extractors.Common.ColumnNameStyle columnNameStyle) {
			this.nameConverter = nameConverter;
			this.separator = separator;
			this.columnNameStyle = columnNameStyle;
		}

		/// <summary>
		/// Example with separator '_': technical name MATNR, description Material, style
		/// CodeAndText and function name SUM give SUM_MATNR_Material before any name converter
		/// runs.
		/// </summary>
		public virtual string Convert(string technicalName, string description, string namePrefix, string functionName) {
			string fieldColumnName;
			switch (ColumnNameStyle) {
				case Extractors.Common.ColumnNameStyle.Code:
					fieldColumnName = technicalName;
					break;
				case Extractors.Common.ColumnNameStyle.PrefixedCode:
					// PrefixedCode requires a non-empty prefix and joins it with a fixed '~', not
					// with the configured separator.
					if (string.IsNullOrEmpty(namePrefix)) { throw new InvalidOperationException("No valid name prefix defined"); }
					fieldColumnName = FormattableString.Invariant($"{namePrefix}~{technicalName}");
					break;
				case Extractors.Common.ColumnNameStyle.CodeAndText:
					fieldColumnName = technicalName + separator + description;
					break;
				case Extractors.Common.ColumnNameStyle.TextAndCode:
					fieldColumnName = description + separator + technicalName;
					break;
				case Extractors.Common.ColumnNameStyle.Text:
					// Text falls back to the technical name when the description is null or empty,
					// so an empty description is never used as the name.
					fieldColumnName = !string.IsNullOrEmpty(description) ? description : technicalName;
					break;
				// Unrecognised styles behave like Code.
				default:
					fieldColumnName = technicalName;
					break;
			}
			if (!string.IsNullOrEmpty(functionName)) {
				fieldColumnName = functionName + separator + fieldColumnName;
			}
			if (null != nameConverter) {
				return nameConverter.Convert(fieldColumnName);
			}
			return fieldColumnName;
		}
	}
}
