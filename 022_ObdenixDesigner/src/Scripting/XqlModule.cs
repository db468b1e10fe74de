/*
 * Exposes xql.writeTableFormatIfList, which turns list userdata into nested parenthesized text: a
 * row of quoted column names followed by one row per item. Any other value is returned unchanged,
 * and nil stays nil.
 */
using System;
using System.Globalization;
using System.Text;
using MoonSharp.Interpreter;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting;

[MoonSharpModule(Namespace = "xql")]
public class XqlModule
{
	public static void MoonSharpInit(Table globalTable, Table ioTable)
	{
	}

	[MoonSharpModuleMethod(Name = "writeTableFormatIfList")]
	public static DynValue WriteTableFormatIfList(ScriptExecutionContext executionContext, CallbackArguments args)
	{
		if (args.Count != 1)
		{
			throw new ScriptRuntimeException("wrong number of arguments to 'writeTableFormatIfList'");
		}

		var arg = args[0];

		if (arg == null || arg.IsNil())
		{
			return DynValue.Nil;
		}

		if (arg.Type == DataType.UserData && arg.UserData != null)
		{
			if (arg.UserData.Object is IListElementUserData listUserData)
			{
				var columns = listUserData.ListElement.Columns;
				var items = listUserData.ListElement.Items;
				var sb = new StringBuilder();
				
				sb.Append("(");
				sb.Append("(");

				for (var i = 0; i < columns.Count; i++)
				{
					// Single quotes are doubled, so a column named it's is written 'it''s'.
					sb.Append("'").Append((columns[i].Name ?? "").Replace("'", "''")).Append("'");

					if (i < columns.Count - 1)
					{
						sb.Append(", ");
					}
				}
				
				sb.Append(")");

					
				// With no items only the header row is written, giving (('A', 'B')).
				if (items.Count > 0)
				{
					sb.Append(", ");

					for (var r = 0; r < items.Count; r++)
					{
						sb.Append("(");
						var props = items[r].Properties;

						for (var i = 0; i < columns.Count; i++)
						{
							var column = columns[i];
							// Values are looked up by column name, so each row follows the column
							// order.
							var value = props[column.Name]?.Value;

							// Columns of other data types append nothing between the separators.
							if (column.DataType == DataElementInfoTypes.Text)
							{
								sb.Append("'").Append((value?.ToString() ?? "").Replace("'", "''")).Append("'");
							}
							else if (column.DataType == DataElementInfoTypes.Number)
							{
								// The number is appended with invariant culture formatting, so
								// the decimal separator is always '.'.
								sb.Append(Convert.ToString(value ?? 0, CultureInfo.InvariantCulture));
							}
							else if (column.DataType == DataElementInfoTypes.Boolean)
							{
								// Boolean values are lowercased, so True prints as true; a missing
								// value prints false, just as a missing number prints 0.
								sb.Append((value?.ToString() ?? "false").ToLowerInvariant());
							}

							if (i < columns.Count - 1)
							{
								sb.Append(", ");
							}
						}
						
						sb.Append(")");

						if (r < items.Count - 1)
						{
							sb.Append(", ");
						}
					}
				}

				sb.Append(")");
				
				// Columns Name (Text) and Qty (Number) with one item x, 3 give (('Name', 'Qty'),
				// ('x', 3)).
				return DynValue.NewString(sb.ToString());
			}
		}

		return arg;
	}
}
