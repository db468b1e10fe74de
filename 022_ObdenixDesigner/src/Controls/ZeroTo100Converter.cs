/*
 * Computes an upper value from a start and an end, and expects at least two inputs. For example,
 * (5, 0) gives 100.0, (-5, -10) gives 95 because the start is not below the end, and (0, 50)
 * returns 50 unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(double), typeof(double))]
	public class ZeroTo100Converter : IMultiValueConverter
	{
		public static ZeroTo100Converter Instance = new ZeroTo100Converter();

		#region IValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values[0] is double currentValue && currentValue >= 0 && values[1] is double maxValue && maxValue == 0)
			{
				return 100.0;
			}

			if (values[0] is double newRangeStart && values[1] is double newRangeEnd && newRangeStart >= newRangeEnd)
			{
				return newRangeStart + 100;
			}

			return values[1];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
