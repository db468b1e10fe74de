/*
 * Formats an S7 primitive variable as an address string with fields separated by semicolons, or
 * returns the text custom structure for anything else.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using Obdenix.Designer.DataModels;
using Obdenix.S7;

namespace Obdenix.Designer.Controls
{
	class S7InfoObjectToVarInfoConverter : IValueConverter
	{
		public static S7InfoObjectToVarInfoConverter Instance = new S7InfoObjectToVarInfoConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var data = value as S7ListElementPrimitiveVariableInfo;

			if (data == null)
			{
				return "custom structure";
			}

			var stringBuilder = new StringBuilder();
			stringBuilder.Append(data.Datatype).Append(";");

			// Only data blocks carry a block number. For example, DataBlock with DbNum 5, Int at
			// offset 10 gives DataBlock;5;Int;10, while Memory gives Memory;Int;10.
			if (data.Datatype == DataType.DataBlock)
			{
				stringBuilder.Append(data.DbNum).Append(";");
			}

			stringBuilder.Append(data.Vartype).Append(";").Append(data.Offset);

			return stringBuilder.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

	}
}
