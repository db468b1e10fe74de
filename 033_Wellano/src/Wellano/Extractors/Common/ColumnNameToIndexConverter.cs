using System;
using System.Collections.Generic;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Converts a column name like COLUMN01 to the column's index (based 0)
	/// </summary>
	internal class ColumnNameToIndexConverter
	{
		/// <summary>
		/// This stays null until Initialize is called; calling Convert before Initialize throws a
		/// NullReferenceException.
		/// </summary>
		private List<string> columnNames;

		/// <summary>
		/// Initializes the instance
		/// </summary>
		/// <param name="namedColumns">The list of all named columns to be able to determine the index</param>
		public void Initialize(IList<string> namedColumns)
		{
			if (namedColumns == null) throw new ArgumentNullException(nameof(namedColumns));
			// The names are copied, so later changes to the caller's list do not affect lookups.
			this.columnNames = new List<string>();
			foreach (var column in namedColumns)
				this.columnNames.Add(column);
		}

		/// <summary>
		/// Returns the index for a given column. See <see cref="ColumnNameToIndexConverter"/> for more details.
		/// </summary>
		public int Convert(string columnName)
		{
			if (columnName == null) throw new ArgumentNullException(nameof(columnName));
			// The match is ordinal and case-sensitive. If a name appears more than once, the
			// lowest index is returned.
			var columnIndex = this.columnNames.FindIndex(n => n.Equals(columnName));
			if (columnIndex == -1) 
				throw new KeyNotFoundException("Column with name " + columnName + " does not exist.");
			return columnIndex;
		}
	}
}
