/*
 * Turns a list column into a System.Linq.Dynamic.Core DynamicProperty whose CLR type matches the
 * column's data type.
 */
using System;
using System.Linq.Dynamic.Core;

namespace Obdenix.Runtime;

public static class ListElementColumnExtensions
{
	public static DynamicProperty ToDynamicProperty(this ListElementColumn value)
	{
		value.ThrowIfNull(nameof(value));

		if (value.DataType == ListElementColumnDataType.String)
		{
			return new DynamicProperty(value.Name, typeof(string));
		}
		else if (value.DataType == ListElementColumnDataType.Number)
		{
			// Number columns become double, whatever the source values were.
			return new DynamicProperty(value.Name, typeof(double));
		}
		else if (value.DataType == ListElementColumnDataType.Boolean)
		{
			return new DynamicProperty(value.Name, typeof(bool));
		}

		// Any data type other than String, Number or Boolean throws.
		throw new NotSupportedException();
	}
}
