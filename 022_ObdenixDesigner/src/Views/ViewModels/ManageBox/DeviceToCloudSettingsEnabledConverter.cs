/*
 * Decides whether the cloud settings controls are enabled for a bound device. The result is true
 * only when the device's user role may set system settings and its main connection type is Http.
 * Anything that is not an ObdenixDevice, null included, gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    public class DeviceToCloudSettingsEnabledConverter : IValueConverter
    {
        public static DeviceToCloudSettingsEnabledConverter Instance = new DeviceToCloudSettingsEnabledConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ObdenixDevice device))
            {
                return false;
            }

            return device.DeviceUserRole.CanSetSystemSettings &&
                   device.MainConnectionType == ObdenixDeviceConnectionTypes.Http;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
