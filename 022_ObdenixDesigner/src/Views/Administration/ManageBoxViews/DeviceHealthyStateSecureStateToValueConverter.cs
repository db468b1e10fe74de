/*
 * Two multi-value converters for the device health view. The first takes a value (a string
 * expected to hold a boolean) and a connection type, and the parameter decides the output: an icon
 * key, localized text, a health state, an inverted flag or a version-based visibility. Azure
 * Service Bus connections are always treated as encrypted. The second converter combines the
 * connection type and a role into a visibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews;

[ValueConversion(typeof(DeviceHealthState), typeof(string))]
[ValueConversion(typeof(ObdenixDeviceConnectionTypes), typeof(string))]
public class DeviceHealthyStateSecureStateToValueMultiConverter : IMultiValueConverter
{
    public static DeviceHealthyStateSecureStateToValueMultiConverter Instance = new DeviceHealthyStateSecureStateToValueMultiConverter();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var value = values[0];

        // A missing or non-enum second value falls back to the enum default, so only an explicit
        // AzureServiceBus value triggers the guarded cases.
        var connectionType = values[1] as ObdenixDeviceConnectionTypes? ?? default;

        var parameterString = (string) parameter;
        switch (parameterString)
        {
            // The guarded cases must stay above the unguarded case with the same label, because
            // the switch takes the first match.
            case "icon" when connectionType == ObdenixDeviceConnectionTypes.AzureServiceBus:
                return "pb_icon_lock";
            case "icon":
                // Only a string that parses to true ("True" or "true") gives the lock. Null,
                // non-string, "false" and unparsable values give the unlock icon.
                return (value is string && bool.TryParse(value as string, out var icon) && icon) ? "pb_icon_lock" : "pb_icon_unlock";

            case "text" when connectionType == ObdenixDeviceConnectionTypes.AzureServiceBus:
                return ResourcesHelper.GetValue("DeviceHealthCheckTabView_ConnectionEncrypted");
            case "text":
                return (value is string && bool.TryParse(value as string, out var encrypted) && encrypted) ? ResourcesHelper.GetValue("DeviceHealthCheckTabView_ConnectionEncrypted") : ResourcesHelper.GetValue("DeviceHealthCheckTabView_ConnectionUnencrypted");
            
            case "state" when connectionType == ObdenixDeviceConnectionTypes.AzureServiceBus:
                return DeviceHealthState.Running;
            case "state":
                return (value is string && bool.TryParse(value as string, out var secure) && secure) ? DeviceHealthState.Running : DeviceHealthState.Info;
            
            case "bool" when connectionType == ObdenixDeviceConnectionTypes.AzureServiceBus:
                return false;
            case "bool":
                // The result is inverted. For example, "false" returns true, "True" returns false,
                // and an Azure Service Bus connection returns false.
                return !(value is string && bool.TryParse(value as string, out var appState) && appState);
            
            case "version":
                // A non-string value yields the boolean true, not a Visibility.
                if (value is not string version)
                {
                    return true;
                }
                // Visible only when the string parses and is below 2.13.3.1. Unparsable version
                // strings fall through to Collapsed.
                if (ProductVersion.TryParse(version, out var productVersion) && ProductVersionExtensions.SmallerThan(productVersion, new ProductVersion("2.13.3.1")))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            default:
                // An unknown or null parameter yields null.
                return null;
        }
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Visible only when the connection is HTTP and the role allows setting system settings.
/// </summary>
public class DeviceConnectionTypeAndSystemSettingsRoleToVisibilityMultiConverter : IMultiValueConverter
{
    public static DeviceConnectionTypeAndSystemSettingsRoleToVisibilityMultiConverter Instance = new();

    /// <inheritdoc />
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
        // Each input defaults to true when it is not the expected type. For example, Http with a
        // null role gives Visible, while AzureServiceBus gives Collapsed whatever the role is.
        var httpConnectionType = true;
        if (value[0] is ObdenixDeviceConnectionTypes pdct)
        {
            httpConnectionType = pdct == ObdenixDeviceConnectionTypes.Http;
        }

        var role = true;
        if (value[1] is Role systemSettingsRole)
        {
            role = systemSettingsRole.CanSetSystemSettings;
        }

        return httpConnectionType && role ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <inheritdoc />
    public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
    {
        // Bindings using this converter must be one-way.
        throw new NotSupportedException();
    }
}
