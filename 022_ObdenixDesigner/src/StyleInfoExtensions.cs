/*
 * Converts a single stored text style into its WPF and XAML forms. ToStyle builds a live Style.
 * ToXaml writes a keyed Style element targeting TextBlock. ToXamlAttributes uses Filter to write
 * only chosen setters as attributes on the element the caller has open.
 */
using System.Linq;
using System.Windows;
using System.Xml;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="StyleInfo"/>.
/// </summary>
internal static class StyleInfoExtensions
{
	/// <summary>
	/// A null style still yields a new, empty Style. Each setter is converted with the style's full
	/// setter list passed along.
	/// </summary>
	public static Style ToStyle(this StyleInfo value)
	{
		Style withProperty = new Style();
		if (value != null)
		{
			foreach (StyleSetterInfo setter in value.Setters)
			{
				withProperty.Setters.Add(setter.ToSetter(value.Setters));
			}
			return withProperty;
		}
		return withProperty;
	}

	public static void ToXaml(this StyleInfo value, XmlTextWriter writer)
	{
		if (value != null && writer != null)
		{
			writer.WriteStartElement("Style");
			writer.WriteAttributeString("x:Key", value.Name);
			writer.WriteAttributeString("TargetType", "TextBlock");
			foreach (StyleSetterInfo setter in value.Setters)
			{
				setter.ToXml(writer);
			}
			writer.WriteEndElement();
		}
	}

	public static void ToXamlAttributes(this StyleInfo value, XmlTextWriter writer, params string[] propertyNames)
	{
		if (value != null && writer != null)
		{
			// Filter matches property names exactly, but the FontFamily check below ignores case.
			// FontFamily values are passed through UriSchemeHelper before being written.
			StyleSetterInfoCollection setters = value.Filter(propertyNames.ToArray());
			foreach (StyleSetterInfo setter in setters)
			{
				string styleValue = setter.Value;
				if (setter.Property?.Equals("FontFamily", System.StringComparison.OrdinalIgnoreCase) == true)
				{
					styleValue = UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolderInUriStyle(styleValue);
				}
				writer.WriteAttributeString(setter.Property, styleValue);
			}
		}
	}

	public static StyleSetterInfoCollection Filter(this StyleInfo value, params string[] propertyNames)
	{
		StyleSetterInfoCollection setters = new StyleSetterInfoCollection();
		// Passing no names gives an empty result rather than every setter. Matches keep the
		// style's setter order.
		if (value != null && propertyNames.Length != 0)
		{
			value.Setters.Where((StyleSetterInfo setter) => propertyNames.Contains(setter.Property)).ForEach(delegate (StyleSetterInfo setter)
			{
				setters.Add(setter);
			});
		}
		return setters;
	}
}
