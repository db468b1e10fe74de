/*
 * Converts between a string setting and a bool, reading only text that bool.TryParse accepts and
 * writing lowercase true or false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
	public class  StringToBoolConverter : IValueConverter
	{
		public static StringToBoolConverter Instance = new StringToBoolConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool parsedSuccessfully;
			// Here parsed is the success flag and parsedSuccessfully is the parsed value.
			// Requiring both makes True give true, while yes or null give false.
			var parsed = bool.TryParse(value?.ToString(), out parsedSuccessfully);

			return (parsedSuccessfully && parsed);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is bool))
			{
				return "false";
			}

			return ((bool)value).ToString().ToLowerInvariant();
		}
	}
}
