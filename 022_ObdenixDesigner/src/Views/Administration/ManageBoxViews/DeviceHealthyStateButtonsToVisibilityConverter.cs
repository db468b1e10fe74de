/*
 * Chooses whether a device-management button is shown from the device's health state, with the
 * string converter parameter picking which rule applies. It first reads the selected device from
 * the shared static ObdenixBoxManageDialog.Current view model, so it only works while that dialog
 * exists.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews;

[ValueConversion(typeof(DeviceHealthState), typeof(Visibility))]
public class DeviceHealthyStateButtonsToVisibilityConverter : IValueConverter
{
    public static DeviceHealthyStateButtonsToVisibilityConverter Instance = new DeviceHealthyStateButtonsToVisibilityConverter();

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // With no device selected, every button is Collapsed, whatever the health value or
        // parameter is.
        if (ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice == null) { return Visibility.Collapsed; }
        var healthy = (DeviceHealthState)value;
        var parameterString = (string) parameter;

        switch (parameterString)
        {
            case "wifi":
            {
                var device = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice;
                // Wifi buttons need two conditions: the device must be Running or ResponseAwaited,
                // and the health state must be Info.
                if (device.State is not (ObdenixDeviceStates.Running or ObdenixDeviceStates.ResponseAwaited))
                {
                    return Visibility.Collapsed;
                }

                return healthy == DeviceHealthState.Info ? Visibility.Visible : Visibility.Collapsed;
            }
            case "version":
                return healthy == DeviceHealthState.Info ? Visibility.Visible : Visibility.Collapsed;
            case "time":
                return healthy == DeviceHealthState.Running ? Visibility.Visible : Visibility.Collapsed;
            case "cert":
                // The cert rule is inverted: it shows the button for every state except
                // CanNotCheck.
                return healthy == DeviceHealthState.CanNotCheck ? Visibility.Collapsed : Visibility.Visible;
            default:
                // A null or unrecognised parameter also lands here, so the button shows only for
                // Failed.
                return healthy == DeviceHealthState.Failed ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Bindings using this converter must be one-way.
        throw new NotSupportedException();
    }
}
