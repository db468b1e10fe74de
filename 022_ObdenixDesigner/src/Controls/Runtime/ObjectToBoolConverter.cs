/*
 * A binding converter that returns true for every input, null included; converting back throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Controls.Runtime;

public class ObjectToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => true;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
