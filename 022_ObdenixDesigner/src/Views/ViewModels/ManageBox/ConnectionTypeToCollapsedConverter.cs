/*
 * Hides a control when the bound connection type equals the type named in the converter parameter,
 * and shows it for every other type. ConnectionTypeToVisibilityConverter applies the opposite
 * test. Bindings use the shared Instance, and only forward conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    /// <summary>
    /// converts ObdenixDeviceConnectionTypes to a visibility that hides the parameter option
    /// </summary>
    public class ConnectionTypeToCollapsedConverter : IValueConverter
    {
        public static ConnectionTypeToCollapsedConverter Instance = new ConnectionTypeToCollapsedConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or unparsable parameter leaves Unknown as the type to hide. With no
            // parameter, a value of Unknown collapses and any other value is visible; with "Http",
            // an Http value collapses.
            var connectionType = ObdenixDeviceConnectionTypes.Unknown;
            if (parameter is string param && Enum.TryParse(param, out ObdenixDeviceConnectionTypes p))
            {
                connectionType = p;
            }

            if (value is ObdenixDeviceConnectionTypes connection)
            {
                return connection != connectionType ? Visibility.Visible : Visibility.Collapsed;
            }

            // Null, or any value that is not a connection type, collapses rather than shows.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
