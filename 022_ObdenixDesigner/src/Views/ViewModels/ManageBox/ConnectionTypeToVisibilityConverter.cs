/*
 * Shows a control only when the bound connection type equals the type named in the converter
 * parameter, and collapses it otherwise. ConnectionTypeToCollapsedConverter applies the inverse
 * test. One shared Instance serves the bindings, and only forward conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    /// <summary>
    /// converts ObdenixDeviceConnectionTypes to a visibility for the parameter option
    /// </summary>
    public class ConnectionTypeToVisibilityConverter : IValueConverter
    {
        public static ConnectionTypeToVisibilityConverter Instance = new ConnectionTypeToVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This Enum.TryParse overload is case-sensitive. A parameter that fails to parse falls
            // back to Unknown, so only a value of Unknown is then shown.
            var connectionType = ObdenixDeviceConnectionTypes.Unknown;
            if (parameter is string param && Enum.TryParse(param, out ObdenixDeviceConnectionTypes p))
            {
                connectionType = p;
            }

            if (value is ObdenixDeviceConnectionTypes connection)
            {
                return connection == connectionType ? Visibility.Visible : Visibility.Collapsed;
            }

            // Null, or a value that is not a connection type, collapses here just as it does in
            // the inverse converter.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
