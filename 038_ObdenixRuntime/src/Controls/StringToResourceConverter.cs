/*
 * Turns a string into a resource key and looks it up. An optional converter parameter is appended
 * as a suffix, so the value "Icon" with the parameter "Small" looks up "IconSmall". When used as a
 * markup extension, it keeps the XAML root control so the lookup can start from that control's
 * resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xaml;

namespace Obdenix.Runtime.Controls;

public class StringToResourceConverter : MarkupExtension, IValueConverter
{
    public static StringToResourceConverter Instance = new();

    private Control _target;

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var resource = (string)value;
        if (resource.IsNullOrEmpty())
        {
            return null;
        }

        var postfix = (string)parameter;
        if (postfix.IsNotNullOrEmpty())
        {
            resource += postfix;
        }

        // FindResource throws when the key is missing, so the application-level lookup is only
        // used when no root control was captured.
        object res = (_target as FrameworkElement)?.FindResource(resource);
        return res ?? Application.Current.FindResource(resource);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // Without a root object provider, the converter is returned with no target, and lookups
        // use only application resources.
        if (serviceProvider.GetService(typeof(IRootObjectProvider)) is not IRootObjectProvider service)
        {
            return this;
        }

        _target = service.RootObject as Control;
        return this;
    }
}
