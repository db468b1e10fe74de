/*
 * Turns a CLR Type into the localized tooltip text for its script return kind, using the same
 * sorting order as the brush converter. The texts are read through ResourcesHelper once, when the
 * class is initialized, and kept as fixed strings after that.
 */
using Obdenix.Designer.Scripting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(Type), typeof(string))]
	public class ReturnTypeClrToToolTipConverter : IValueConverter
	{
		/// <summary>
		/// Despite its name, this map holds strings, one for each ReturnType that Convert can
		/// produce.
		/// </summary>
		public static Dictionary<ReturnType, string> DataTypeToBrushMap = new Dictionary<ReturnType, string>
		{
			{  ReturnType.Void, ResourcesHelper.GetValue("ReturnTypeClrToToolTipConverter_NoReturnHere_")},
			{  ReturnType.String, ResourcesHelper.GetValue("ReturnTypeClrToToolTipConverter_StringIsReturned_")},
			{  ReturnType.Number, ResourcesHelper.GetValue("ReturnTypeClrToToolTipConverter_NumberIsReturned_")},
			{  ReturnType.Boolean, ResourcesHelper.GetValue("ReturnTypeClrToToolTipConverter_BooleanIsReturned_")},
			{  ReturnType.Color, ResourcesHelper.GetValue("ReturnTypeClrToToolTipConverter_ColorIsReturned_")},
			{  ReturnType.LuaDate, ResourcesHelper.GetValue("ReturnTypeClrToToolTipConverter_LuaDateIsReturned_")},
		};

		public static ReturnTypeClrToToolTipConverter Instance = new ReturnTypeClrToToolTipConverter();
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var retType = ReturnType.Void;

			var valueType = value as Type;

			// A null or non-Type value leaves Void and returns the no-return text.
			if (valueType != null)
			{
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
				else if (valueType == typeof(System.Windows.Media.Brush) ||
						 (typeof(System.Windows.Media.Brush).IsAssignableFrom(valueType)) ||
						 valueType == typeof(System.Windows.Media.Color))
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
