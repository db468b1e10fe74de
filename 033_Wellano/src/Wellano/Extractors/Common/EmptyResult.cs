using System;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Represents a SAP result of 0 rows
	/// </summary>
	internal class EmptyResult : BaseResult, IResultTableNamedColumns
	{
		/// <summary>
		/// RowsCount is always 0, but the column count is kept so that column-index validation and
		/// copies still match the shape of the schema.
		/// </summary>
		private readonly int columnsCount;

		/// <inheritdoc/>
		public override int RowsCount => 0;

		/// <inheritdoc/>
		public override int ColumnsCount => this.columnsCount;

		/// <summary>
		/// Initializes this instance with a default column count of 0.
		/// </summary>
		public EmptyResult()
		{
			this.columnsCount = 0;
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <param name="columnsCount">The number of columns</param>
		public EmptyResult(int columnsCount)
		{
			this.columnsCount = columnsCount;
		}

		/// <inheritdoc/>
		public override object GetValue(int columnIndex)
		{
			// Argument errors, meaning no row selected or a bad column, are raised before the
			// empty-result error. Because no row can be selected when RowsCount is 0, the first
			// check is the one that throws.
			this.EnsureGetValueParameters(columnIndex);
			throw new InvalidOperationException("Result is empty");
		}

		/// <inheritdoc/>
		public object GetValue(string columnName)
		{
			// The column name is never checked here, so an unknown name gets the same error as a
			// known one.
			if (this.SelectedRowIndex == null) 
				throw new InvalidOperationException("No row selected");

			throw new InvalidOperationException("Result is empty");
		}

		/// <inheritdoc/>
		public override IResultTable ShallowCopy()
		{
			// A new instance starts with no row selected, whatever the selection of this instance
			// is.
			return new EmptyResult(this.ColumnsCount);
		}
	}
}
