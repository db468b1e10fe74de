/*
 * Turns a bound value into a bool: null, empty strings, strings that parse as the integer 0, and
 * zero int, long, double or decimal values give false; a bool passes through, and anything else
 * gives true.
 */
namespace Obdenix.Runtime.Controls
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using Obdenix.Common;

	public class ObjectToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The check is for exactly bool, so a bool? target also throws.
			if (targetType != typeof(bool))
			{
				throw new InvalidCastException("Target type must be bool.");
			}

			if (value == null)
			{
				return false;
			}

			var valueAsString = value as string;
			// int.TryParse accepts forms like " 0", "-0" or "00" as zero, but "0.0" and "false" do
			// not parse and yield true.
			if (valueAsString != null
				&& (valueAsString.IsNullOrEmpty() || (int.TryParse(valueAsString, out int parsedInt) && parsedInt == 0)))
			{
				return false;
			}
			else
			{
				if (value is int)
				{
					var valueInt = (int)value;
					if (valueInt == 0)
					{
						return false;
					}
				}

				if (value is Int64)
				{
					var valueInt = (Int64)value;
					if (valueInt == 0)
					{
						return false;
					}
				}

				if (value is Double)
				{
					var valueDouble = (Double)value;
					if (valueDouble == 0)
					{
						return false;
					}
				}

				if (value is Decimal)
				{
					var valueDecimal = (Decimal)value;
					if (valueDecimal == 0)
					{
						return false;
					}
				}

				if (value is bool)
				{
					return (bool)value;
				}
			}

			return true;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
