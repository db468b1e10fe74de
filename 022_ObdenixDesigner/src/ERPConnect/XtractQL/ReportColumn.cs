using System;

namespace ERPConnect.XtractQL
{
	/// <summary>
	///		Describes a Report column.
	/// </summary>
	public class ReportColumn
	{
		/// <summary>
		///		Position of the column.
		/// </summary>
		public int Position { get; }

		/// <summary>
		///		Name of the column.
		/// </summary>
		public string Name { get; }

		/// <summary>
		///		Offset of the column.
		/// </summary>
		public int Offset { get; }

		/// <summary>
		///		Length of the column.
		/// </summary>
		public int Length { get; }

		/// <summary>
		///		Creates the <see cref="ReportColumn">ReportColumn</see> object.
		/// </summary>
		/// <param name="position">Position of the column.</param>
		/// <param name="name">Name of the column.</param>
		/// <param name="offset">Offset of the column.</param>
		/// <param name="length">Length of the column.</param>
		/// <exception cref="System.ArgumentException">
		///		The specified offset is negative.
		/// </exception>
		public ReportColumn(int position, string name, int offset, int length)
		{
			// Only a negative offset is rejected; position and length are stored as given without
			// a range check, and the name may be null.
			if (offset < 0)
				throw new ArgumentException("Parameter cannot be negative", nameof(offset));
	
			Position = position;
			Name = name;
			Offset = offset;
			Length = length;
		}
	}
}
