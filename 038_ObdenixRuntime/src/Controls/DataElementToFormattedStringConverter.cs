using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Runtime.Controls
{
	/// <summary>
	/// Contains information regarding the <see cref="DataElementToFormattedStringConverter"/> parameter.
	/// </summary>
	public class DataElementToFormattedStringConverterParameterInfo
	{
		/// <summary>
		/// The <see cref="DataElement"/> to use for the conversion.
		/// </summary>
		public DataElement DataElement
		{
			get; set;
		}

		/// <summary>
		/// The <see cref="FormatEngine"/> pattern to use.
		/// </summary>
		public string Format
		{
			get; set;
		}
	}

	/// <summary>
	/// Converts data elements into string.
	/// </summary>
	[ValueConversion(typeof(object), typeof(string))]
	public class DataElementToFormattedStringConverter : IValueConverter
	{
		/// <summary>
		/// The converter holds no state, so a single shared instance serves all bindings.
		/// </summary>
		public static DataElementToFormattedStringConverter Instance = new DataElementToFormattedStringConverter();

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// When the parameter carries a DataElement, that element is converted and the bound
			// value is ignored.
			if (parameter is DataElementToFormattedStringConverterParameterInfo converterParameterInfo &&
				converterParameterInfo.DataElement is DataElement dataElement)
			{
				// A format applies only to number and string elements. Other element types, or an
				// empty format, fall through to ToString.
				if (converterParameterInfo.Format.IsNotNullOrEmpty())
				{
					if (dataElement is NumberElement numberElement && numberElement.Value != null)
					{
						return FormatEngine.Convert((double)numberElement.Value, converterParameterInfo.Format);
					}
					else if (dataElement is StringElement stringElement)
					{
						return FormatEngine.Convert((string)stringElement.Value, converterParameterInfo.Format);
					}
				}

				// A null element value yields null, which the binding treats as its null value.
				return dataElement?.Value?.ToString();
			}

			if (value == null)
			{
				return null;
			}

			return value.ToString();
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		/// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The conversion is one-way only.
			throw new NotSupportedException();
		}
	}
}
