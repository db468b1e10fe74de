/*
 * Maps a ReturnType enum value straight to a color brush, with no step that sorts CLR types. It
 * uses the same hex colors as the CLR-type brush converter but builds its own brush instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(ReturnType), typeof(Brush))]
	public class ReturnTypeEnumToBrushConverter : IValueConverter
	{
		public static ReturnTypeEnumToBrushConverter Instance = new ReturnTypeEnumToBrushConverter();

		/// <summary>
		/// Void is transparent here, while a value that is not a ReturnType gets white in Convert.
		/// </summary>
		private static Dictionary<ReturnType, Brush> _returnTypeToBrushMap = new Dictionary<ReturnType, Brush>
		{
			{  ReturnType.Void, Brushes.Transparent },
			{  ReturnType.String, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00D08A")) },
			{  ReturnType.Number, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#008ED6")) },
			{  ReturnType.Boolean, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D97B00")) },
			{  ReturnType.Color, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D10023")) },
			{  ReturnType.LuaDate, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4000D7")) },
		};

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ReturnType retType;
			// Boxed enum values pass the is check, while null and any other type return white.
			if (value is ReturnType)
				retType = (ReturnType)value;
			else
				return Brushes.White;

			return _returnTypeToBrushMap[retType];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
