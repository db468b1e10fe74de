/*
 * Maps a CLR Type to the brush that marks a script return kind. It first sorts the type into a
 * ReturnType and then looks up that kind's brush. The hex strings are parsed once into static
 * brushes, and the map getter wraps those same instances.
 */
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(Type), typeof(Brush))]
	public class ReturnTypeClrToBrushConverter : IValueConverter
	{
		public static readonly string StringColor = "#00D08A";
		public static readonly string NumberColor = "#008ED6";
		public static readonly string BooleanColor = "#D97B00";
		public static readonly string ColorColor = "#D10023";
		public static readonly string LuaDateColor = "#4000D7";

		public static readonly Brush StringBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(StringColor));
		public static readonly Brush NumberBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(NumberColor));
		public static readonly Brush BooleanBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BooleanColor));
		public static readonly Brush ColorBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ColorColor));
		public static readonly Brush LuaDateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(LuaDateColor));

		/// <summary>
		/// Builds a new dictionary on every get, but its values are the static brushes, so callers
		/// get the same brush objects on each call.
		/// </summary>
		public static Dictionary<ReturnType, Brush> DataTypeToBrushMap
		{
			get
			{
				return new Dictionary<ReturnType, Brush>
				{
					{ ReturnType.Void, Brushes.Transparent },
					{ ReturnType.String, StringBrush },
					{ ReturnType.Number, NumberBrush },
					{ ReturnType.Boolean, BooleanBrush },
					{ ReturnType.Color, ColorBrush },
					{ ReturnType.LuaDate, LuaDateBrush },
				};
			}
		}

		public static ReturnTypeClrToBrushConverter Instance = new ReturnTypeClrToBrushConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var retType = ReturnType.Void;

			var valueType = value as Type;

			// A null or non-Type value keeps Void, which maps to a transparent brush.
			if (valueType != null)
			{
				// The exact checks for string, bool and DateTime run before IsNumericType, so
				// those three types are sorted first.
				if (valueType == typeof(string))
				{
					retType = ReturnType.String;
				}
				else if (valueType == typeof(bool))
				{
					retType = ReturnType.Boolean;
				}
				else if (valueType == typeof(DateTime))
				{
					retType = ReturnType.LuaDate;
				}
				else if (valueType.IsNumericType())
				{
					retType = ReturnType.Number;
				}
				else if (valueType == typeof(SolidColorBrushMock) ||
						 valueType == typeof(System.Windows.Media.Brush) ||
						 (typeof(System.Windows.Media.Brush).IsAssignableFrom(valueType)) || 
						 valueType == typeof(Color))
				{
					retType = ReturnType.Color;
				}
			}

			return DataTypeToBrushMap[retType];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
