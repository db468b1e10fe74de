/*
 * Supplies the variable types a user may pick for an S7 memory area. Input, Output and Memory get
 * a fixed list of ten basic types, and DataBlock gets every VarType value. Null or any other value
 * yields an empty string.
 */
using Obdenix.S7;
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
	class S7DataTypeToVarTypesConverter : IValueConverter
	{
		public static S7DataTypeToVarTypesConverter Instance = new S7DataTypeToVarTypesConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return string.Empty;
			}

			if (value is DataType)
			{
				var dataType = (DataType) value;

				switch (dataType)
				{
					case DataType.Input:
					case DataType.Output:
					case DataType.Memory:

						return new ArrayList
						{
							VarType.Bit,
							VarType.Byte,
							VarType.Char,
							VarType.Int,
							VarType.Word,
							VarType.UInt,
							VarType.Real,
							VarType.DInt,
							VarType.DWord,
							VarType.UdInt,
						};
					case DataType.DataBlock:
						// Enum.GetValues returns an Array of the enum rather than the ArrayList
						// used above; both are IEnumerable.
						return Enum.GetValues(typeof(VarType));
				}
			}

			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
