using System;
using System.Linq;

namespace ERPConnect.Linq
{
	/// <summary>
	/// Methods a LINQ filter of an <see cref="ERPTable{TEntity}"/> may call; the query provider turns them into
	/// ABAP conditions.
	/// </summary>
	public static class ERPExtensions
	{
		/// <summary>True when the value is one of the given values; in a query it becomes an IN condition.</summary>
		public static bool InList<T>(this T value, params T[] values) => values != null && values.Contains(value);
	}
}
