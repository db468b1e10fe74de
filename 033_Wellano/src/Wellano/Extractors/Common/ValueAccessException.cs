using System;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Indicates that the value at position <see cref="RowIndex"/> and <see cref="ColumnIndex"/> could not be accessed.
	/// </summary>
	internal sealed class ValueAccessException : Exception
	{
		/// <summary>
		/// Gets the index of the column in the result where the value could not be accessed.
		/// </summary>
		public int ColumnIndex { get; }

		/// <summary>
		/// Gets the index of the row in the result where the value could not be accessed.
		/// </summary>
		public int RowIndex { get; }

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public ValueAccessException(int columnIndex, int rowIndex, Exception innerException)
			: base($"Error while accessing value of row {rowIndex}, column {columnIndex}", innerException)
		{
			// Both constructors set the indices the same way and differ only in the message. The
			// second one includes the raw value that failed to convert.
			this.ColumnIndex = columnIndex;
			this.RowIndex = rowIndex;
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public ValueAccessException(int columnIndex, int rowIndex, string valueRaw, Exception innerException)
			: base($"Error while converting value '{valueRaw}' of row {rowIndex}, column {columnIndex}", innerException)
		{
			this.ColumnIndex = columnIndex;
			this.RowIndex = rowIndex;
		}
	}
}
