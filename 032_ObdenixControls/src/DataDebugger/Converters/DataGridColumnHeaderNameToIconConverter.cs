/*
 * Maps a DataGrid column to an icon name from its data type. With one value, that value is taken
 * as the type name. With two, values[0] is the column name and values[1] a DataTable or DataView
 * whose matching column's DataType name is used.
 */
using System;
using System.Data;
using System.Windows.Data;

namespace Obdenix.Controls.DataDebugger.Converters
{
    public class DataGridColumnHeaderNameToIconConverter : IMultiValueConverter
    {
        public static readonly DataGridColumnHeaderNameToIconConverter Instance =
            new DataGridColumnHeaderNameToIconConverter();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var iconName = "pb_datasource_string";
            var headerType = "";
            if (values != null)
            {
                switch (values.Length)
                {
                    case 1:
                        headerType = values[0] as string;
                        break;
                    case 2:
                        var columnName = values[0] as string;
                        var dataView = values[1] as DataTable ?? (values[1] as DataView)?.Table;

                        if (!string.IsNullOrEmpty(columnName) && dataView != null && dataView.Columns.Contains(columnName))
                        {
                            // Double is renamed Number before the switch. Other types such as
                            // Int32 or DateTime keep their names and fall through to the string
                            // icon.
                            headerType = dataView.Columns[columnName].DataType?.Name?.Replace("Double", "Number");
                        }

                        break;
                }
            }

            // A null, unknown or missing type name, including a wrong value count, keeps the
            // default pb_datasource_string.
            iconName = headerType switch
            {
                "Number" => "pb_datasource_number",
                "String" => "pb_datasource_string",
                "Boolean" => "pb_datasource_boolean",
                _ => iconName
            };
            return iconName;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
