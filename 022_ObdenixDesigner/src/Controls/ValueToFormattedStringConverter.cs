using System;
using System.Globalization;
using System.Windows.Data;
using Obdenix.Designer.ViewModels;

namespace Obdenix.Designer.Controls
{
	public class ValueToFormattedStringConverter : IMultiValueConverter
	{
		#region Constructors

		public static ValueToFormattedStringConverter Instance = new ValueToFormattedStringConverter();

		#endregion

		#region IValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values != null && values.Length == 2)
			{
				if (values[1] is string pattern)
				{
					// values[1] is the format pattern; only a non-null parsed converter is
					// applied.
					FormatConverter formatConverter = FormatConverter.Parse(pattern);
					if (formatConverter != null)
					{
						if (values[0] is double d)
						{
							return formatConverter.Convert(d);
						}

						// We expect a real value. We can only support
						// double (because of the Parse implementation)
						if (values[0] is string text)
						{
							// Strings are passed to the format converter as they are; other value
							// types skip formatting.
							return formatConverter.Convert(text);
						}
					}
				}

				if (values[0] is double value)
				{
          // we do not have a formatConverter. So just return the double as String
          return value.ToString(culture);
				}

				if (values[0] is string s)
				{
					return s;
        }  
			}

			// Anything other than exactly two values, or a value that is neither double nor
			// string, yields an empty text.
			return String.Empty;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
