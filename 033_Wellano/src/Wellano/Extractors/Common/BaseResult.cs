/*
 * Supplies the row selection and bounds checks that result tables share. Subclasses set the counts
 * and implement GetValue, while callers pick a row through SelectedRowIndex.
 * EnsureGetValueParameters rejects a read when no row is selected or when the column lies outside
 * 0..ColumnsCount-1.
 */
using System;

namespace Wellano.Extractors.Common
{
	/// <summary>
	/// Implements common logic of reading a table
	/// </summary>
	internal abstract class BaseResult : IResultTable
	{
		protected int? RowIndex;

		/// <inheritdoc/>
		public virtual int ColumnsCount { get; protected set; }

		/// <inheritdoc/>
		public virtual int RowsCount { get; protected set; }

		/// <inheritdoc/>
		public abstract object GetValue(int columnIndex);

		/// <inheritdoc/>
		public virtual int? SelectedRowIndex
		{
			get => RowIndex;
			set
			{
				if (value.HasValue)
				{
					var rowIndex = value.Value;
					// Valid rows are 0..RowsCount-1, so when RowsCount is 0 every index throws and
					// the only allowed selection is null.
					if (0 > rowIndex || RowsCount <= rowIndex) throw new ArgumentOutOfRangeException(nameof(value));
					RowIndex = rowIndex;
				}
				else
					RowIndex = null;
			}
		}

		/// <inheritdoc/>
		public abstract IResultTable ShallowCopy();

		protected void EnsureGetValueParameters(int columnIndex)
		{
			if (SelectedRowIndex == null) throw new InvalidOperationException("No row selected");
			if (0 > columnIndex || ColumnsCount <= columnIndex) throw new ArgumentOutOfRangeException(nameof(columnIndex), columnIndex, null);
		}
	}
}
