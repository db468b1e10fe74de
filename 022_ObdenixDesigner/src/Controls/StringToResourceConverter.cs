/*
 * Resolves a resource from a key made of the bound string plus an optional suffix taken from the
 * converter parameter. ProvideValue stores the root Control of the XAML that uses it. Convert
 * searches that control's resources first and otherwise the application's.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xaml;

namespace Obdenix.Designer.Controls
{
	public class StringToResourceConverter : MarkupExtension, IValueConverter
	{
		public static StringToResourceConverter Instance = new StringToResourceConverter();

		private Control _target;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var dynamicResourceString = (string) value;
			// A null or empty key returns null before any lookup, and a non-string value throws on
			// the cast above.
			if (!dynamicResourceString.IsNotNullOrEmpty())
			{
				return null;
			}

			var suffix = (string)parameter;
			if (suffix.IsNotNullOrEmpty())
			{
				dynamicResourceString += suffix;
			}

			// FindResource throws when the key is missing, so the application lookup runs only
			// when no root control was stored.
			return ((FrameworkElement)_target)?.FindResource(dynamicResourceString) ?? Application.Current.FindResource(dynamicResourceString);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			var service = serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;

			if (service == null)
			{
				return this;
			}

			_target = service.RootObject as Control;

			return this;
		}
	}
}
