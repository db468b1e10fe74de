namespace Obdenix.Runtime.RuntimePageControls.Converters;

using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;

/// <summary>
/// Represents a value converter that converts a column name to an icon name for the data grid column header.
/// </summary>
public class DataGridColumnHeaderNameToIconConverter : IMultiValueConverter
{
	private const string DEFAULT_ICON = "pb_datasource_string";

	/// <summary>
	/// Gets the default instance of the converter.
	/// </summary>
	public static DataGridColumnHeaderNameToIconConverter Instance = new DataGridColumnHeaderNameToIconConverter();

	/// <summary>
	/// Converts the values of multiple bindings to a single value.
	/// </summary>
	/// <param name="values">An array of objects to be used as input values.</param>
	/// <param name="targetType">The type of the binding target property.</param>
	/// <param name="parameter">A parameter to use in the conversion logic.</param>
	/// <param name="culture">The culture to use in the conversion.</param>
	/// <returns>An object representing the converted value.</returns>
	public object Convert(object[]? values, Type targetType, object? parameter, CultureInfo culture)
	{
		string? dataType = string.Empty;
		var iconName = DEFAULT_ICON;
		
		if (values != null)
		{
			switch (values.Length)
			{
				// A single value is taken as the type name itself, for example "Boolean".
				case 1:
					dataType = values[0] as string;
					break;
				case 2:
				{
					var columnName = values[0] as string;
					// A DataView binding is resolved to its underlying table, so either source
					// yields the column's type.
					var dataSource = (values[1] as DataTable) ?? (values[1] as DataView)?.Table;
					if (!string.IsNullOrEmpty(columnName) && dataSource != null && dataSource.Columns.Contains(columnName))
					{
						// Only the CLR type name is matched below, so Double is renamed to hit the
						// number icon; other numeric types such as Int32 or Decimal fall back to
						// the default icon.
						dataType = dataSource.Columns[columnName].DataType?.Name?.Replace("Double", "Number");
					}
					break;
				}
			}
		}

		// A null or unknown type name keeps the string icon, so the header always gets an icon.
		iconName = dataType switch
		{
			"Number" => "pb_datasource_number",
			"String" => "pb_datasource_string",
			"Boolean" => "pb_datasource_boolean",
			_ => iconName
		};

		return iconName;
	}
	
	/// <summary>
	/// Not supported.
	/// </summary>
	/// <param name="value">The data column name.</param>
	/// <param name="targetTypes">The desired target type.</param>
	/// <param name="parameter">Not used.</param>
	/// <param name="culture">Not used.</param>
	/// <returns>Nothing.</returns>
	/// <exception cref="NotSupportedException">Technically NotSupported.</exception>
	public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
