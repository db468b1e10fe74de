/*
 * Helpers for a collection of named text styles: ordering them for display, writing them out as
 * XAML Style elements, and adding any built-in font styles the collection lacks. Sort keys the
 * built-in names by their position in DefaultFonts.List so they keep that order among themselves.
 * The XAML writers keep collection order and hand each entry to StyleInfo.ToXaml.
 * SetDefaultStylesIfMissing builds each absent built-in style from the current theme fonts, so
 * calling it first makes Sort and ToXaml include the full default set. A null collection yields an
 * empty sequence, an empty string or no change.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="StyleInfoCollection"/>.
/// </summary>
internal static class StyleInfoCollectionExtensions
{
    /// <summary>
    /// Returns the styles in sort-key order rather than collection order. A name found in
    /// DefaultFonts.List is prefixed with its list index, zero-padded to three digits; any other
    /// name is used as it is. The SortedList orders keys with the default string comparer. As a
    /// result the built-in styles come out in list order and ahead of names that begin with a
    /// letter, and custom styles follow by name.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<StyleInfo> Sort(this StyleInfoCollection value)
    {
        if (value != null)
        {
            string[] values = DefaultFonts.List;
            System.Collections.Generic.SortedList<string, StyleInfo> sorted = new System.Collections.Generic.SortedList<string, StyleInfo>();
            foreach (StyleInfo item in value)
            {
                string name = item.Name;
                // Example: if Header1 sits at index 2 of the list, its key becomes "002Header1".
                // The padding keeps index 10 ("010") after index 9 ("009") instead of between 1
                // and 2.
                int index = Array.IndexOf(values, name);
                if (index > -1)
                    name = index.ToString().PadLeft(3, '0') + name;
                // SortedList.Add throws when two styles produce the same key. Duplicate names in
                // the collection, or a custom name equal to a prefixed key such as "002Header1",
                // therefore make the whole sort fail.
                sorted.Add(name, item);
            }
            // The returned values are the sorted list's value view, already in key order.
            return sorted.Values;
        }
        // A null collection sorts to an empty sequence instead of throwing.
        return Enumerable.Empty<StyleInfo>();
    }

	public static string ToXaml(this StyleInfoCollection value)
	{
		if (value != null)
		{
			// The string is read only after the XmlTextWriter is disposed, so everything it
			// buffered has reached the StringWriter. Each style becomes a sibling Style element,
			// written with indented formatting.
			using (StringWriter withProperty = new StringWriter())
			{
				using (XmlTextWriter writer = new XmlTextWriter(withProperty))
				{
					writer.Formatting = Formatting.Indented;
					value.ToXaml(writer);
				}
				return withProperty.ToString();
			}
		}
		// Null gives an empty string, never null.
		return string.Empty;
	}

	/// <summary>
	/// Writes the styles in collection order, not Sort order, at the writer's current position. A
	/// null writer is passed on to StyleInfo.ToXaml, which then writes nothing.
	/// </summary>
	public static void ToXaml(this StyleInfoCollection value, XmlTextWriter writer)
	{
		if (value != null)
		{
			foreach (StyleInfo styleInfo in value)
			{
				styleInfo.ToXaml(writer);
			}
		}
	}

	/// <summary>
	/// Adds a style for each of the eight built-in names that the collection's indexer reports as
	/// null. A style already present under one of those names is left untouched, so a customised
	/// default survives repeated calls. Missing entries are appended in the order Small, Default,
	/// Header1, Header2, Header3, Title, SubTitle, Button; Sort later reorders them by
	/// DefaultFonts.List.
	/// </summary>
	public static void SetDefaultStylesIfMissing(this StyleInfoCollection value)
	{
		if (value != null)
        {
            // add missing default font styles ...
            if (value[DefaultFonts.Small] == null)
            {
                // Each default is a TextBlock style with six setters. Colour, size, family and
                // weight come from the matching theme font, while font style and text decorations
                // are fixed to the strings "Normal" and "None". ToStyleInfo then stores the style
                // under the built-in name.
                Style style = new Style();
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Small.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Small.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Small.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Small.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.Small));
            }
            if (value[DefaultFonts.Default] == null)
            {
                Style style = new Style();
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Default.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Default.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Default.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Default.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.Default));
            }
            if (value[DefaultFonts.Header1] == null)
            {
                Style style = new Style();
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Header1.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Header1.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Header1.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Header1.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.Header1));
            }
            if (value[DefaultFonts.Header2] == null)
            {
                Style style = new Style();
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Header2.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Header2.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Header2.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Header2.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.Header2));
            }
            if (value[DefaultFonts.Header3] == null)
            {
                Style style = new Style();
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Header3.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Header3.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Header3.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Header3.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.Header3));
            }
            if (value[DefaultFonts.Title] == null)
            {
                Style style = new Style();
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Title.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Title.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Title.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Title.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.Title));
            }
            if (value[DefaultFonts.SubTitle] == null)
            {
                Style style = new Style();
                // The SubTitle key takes its values from the theme's Subtitle font.
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Subtitle.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Subtitle.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Subtitle.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Subtitle.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.SubTitle));
            }
            if (value[DefaultFonts.Button] == null)
            {
                Style style = new Style();
                style.Setters.Add(new Setter(TextBlock.ForegroundProperty, PackageThemeService.Fonts.Button.Color));
                style.Setters.Add(new Setter(TextBlock.FontSizeProperty, PackageThemeService.Fonts.Button.FontSize));
                style.Setters.Add(new Setter(TextBlock.FontFamilyProperty, PackageThemeService.Fonts.Button.FontFamily));
                style.Setters.Add(new Setter(TextBlock.FontStyleProperty, "Normal"));
                style.Setters.Add(new Setter(TextBlock.FontWeightProperty, PackageThemeService.Fonts.Button.FontWeight));
                style.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, "None"));
                value.Add(style.ToStyleInfo(DefaultFonts.Button));
            }
        }
    }
}
