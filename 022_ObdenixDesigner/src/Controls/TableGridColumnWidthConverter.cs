/*
 * Translates a column width between its stored form and the label shown in the editor. Auto
 * becomes Cut, star becomes Fill, and an integer pixel width passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(string), typeof(ImageSource))]
	public class TableGridColumnWidthConverter : IValueConverter
	{
		public static TableGridColumnWidthConverter Instance = new TableGridColumnWidthConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var columnWidth = value as string;
			if (columnWidth == "Auto")
			{
				return "Cut";
			}
			
			if (columnWidth == "Pixels")
			{
				return "100"; // Pixels is showing something like e.g. 100 in Text Field
			}

			int stringValue;
			// Any text that is not an integer, including null, also shows as Fill, e.g. 1.5 or 2*.
			if (columnWidth == "*" || !int.TryParse(columnWidth, out stringValue))
			{
				return "Fill";
			}

			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string columnWidth = value as string;
			if (columnWidth == "Fill")
			{
				return "*";
			}
			if (columnWidth == "Cut")
			{
				return "Auto";
			}
			if (columnWidth == "Pixels")
			{
				return "100"; // Pixels is showing something like e.g. 100 in Text Field
			}
			// Pixel numbers and unknown labels go back as they came, so 150 stays 150.
			return value;
		}
	}
}
