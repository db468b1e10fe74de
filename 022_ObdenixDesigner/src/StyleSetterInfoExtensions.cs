using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="StyleSetterInfo"/>.
/// </summary>
internal static class StyleSetterInfoExtensions
{
	/// <summary>
	/// The WPF setter for the <see cref="TextBlock"/> property the setter names (styles target
	/// TextBlock, as <see cref="StyleInfoExtensions.ToXaml"/> writes them); the value text is
	/// converted by the property's type converter. A FontFamily value is first rewritten from the
	/// data scheme to the local folder, as the XAML attributes are.
	/// </summary>
	/// <param name="value">The setter to convert.</param>
	/// <param name="setters">The setters of the same style.</param>
	public static Setter ToSetter(this StyleSetterInfo value, StyleSetterInfoCollection setters)
	{
		DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromName(value.Property, typeof(TextBlock), typeof(TextBlock));
		if (descriptor == null)
		{
			throw new ArgumentException($"'{value.Property}' is no property a text style can set.", nameof(value));
		}

		string text = value.Value;
		if (value.Property.Equals("FontFamily", StringComparison.OrdinalIgnoreCase))
		{
			text = UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolderInUriStyle(text);
		}

		object converted = descriptor.Converter.CanConvertFrom(typeof(string))
			? descriptor.Converter.ConvertFromInvariantString(text)
			: text;
		return new Setter(descriptor.DependencyProperty, converted);
	}
}
