/*
 * Supplies the designer's built-in color themes and per-control default styles, and gathers every
 * color used in a package. A static table maps each Theme to a ThemeStyle of color strings. Nested
 * static classes turn that table into arrays indexed by the theme's numeric value, and their
 * properties resolve the current theme from the manifest stored by SetManifest on every read. That
 * stored manifest is the shared state: until SetManifest is called, every lookup falls back to
 * DefaultTheme. ExtractProjectColors walks a package by reflection through GetProperties and
 * returns its colors ranked by how often they occur.
 */
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Utility.ProjectColorsConverters;
using Obdenix.Designer.Core;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer.UI.DesignerTemplates;

/// <summary>
/// Service for managing themed UI element styles.
/// </summary>
internal static class PackageThemeService
{
	/// <summary>
	/// Fallback theme for every lookup that has no manifest, no theme object or a name that does
	/// not parse. It is a mutable static field, so assigning a new value changes what every nested
	/// style property returns on its next read.
	/// </summary>
	internal static Theme DefaultTheme = Theme.Petrol;

	/// <summary>
	/// Fully opaque white in the eight-digit #AARRGGBB form that the solid colors here use. It also
	/// fills the dark-theme slots of several hand-written per-theme arrays below.
	/// </summary>
	internal const string WHITE = "#FFFFFFFF";

	/// <summary>
	/// Manifest last passed to SetManifest, or null until then. GetCurrentTheme,
	/// GetCurrentThemeStyle and the Button and ChartColors overrides read it on each access, so
	/// replacing it changes every later result without rebuilding any array.
	/// </summary>
	private static ManifestInfo _manifest;

	/// <summary>
	/// One built-in palette per Theme value. Solid colors are eight-digit #AARRGGBB strings, while
	/// gradient ends are six-digit #RRGGBB strings without alpha. Entries are added Light through
	/// Retro, matching enum values 0 to 5. The nested classes build arrays from _colors.Values and
	/// index them with (int)theme, so adding a theme means adding an entry here, an enum member
	/// with the next number, and a slot in every hand-written array below.
	/// </summary>
	private static readonly Dictionary<Theme, ThemeStyle> _colors = new Dictionary<Theme, ThemeStyle> {
		{
			Theme.Light, new ThemeStyle(
	   background1: WHITE,
	   background2: "#FFF5F6F7",
	   background3: "#FFE8EBED",

	   foreground: "#FF000A12",

	   primary: "#FF3F51B5",
	   transparent: "#00000000",

	   highlight1: "#FF00BCD4",
	   highlight2: "#FFCDDC39",
	   highlight3: "#FFFF9800",

	   signal1: "#FFFF5722",
	   signal2: "#FFFFC107",
	   signal3: "#FF009688",

	   gradient1: (startColor: "#3F51B5", endColor: "#00BCD4"),
	   gradient2: (startColor: "#00BCD4", endColor: "#009688"),
	   gradient3: (startColor: "#CEDD3E", endColor: "#FFC107"),
	   gradient4: (startColor: "#FF9800", endColor: "#FF5722"),
	   gradient5: (startColor: "#FF5722", endColor: "#FF2247"),
	   gradient6: (startColor: "#FFC107", endColor: "#FFEA07"),
	   gradient7: (startColor: "#009688", endColor: "#008996"),

	   backgroundGradient1: (startColor: "#FFFFFF", endColor: "#DEE2E5"),
	   backgroundGradient2: (startColor: "#F5F6F7", endColor: "#E1E5E8"),
	   backgroundGradient3: (startColor: "#E8EBED", endColor: "#D7DBDE")
		)
		},
		{
			Theme.Dark, new ThemeStyle(
	   background1: "#FF000A12",
	   background2: "#FF263238",
	   background3: "#FF4F5B62",

	   foreground: "#FFFFFFFF",

	   primary: "#FF18FFFF",
	   transparent: "#00000000",

	   highlight1: "#FFFFC246",
	   highlight2: "#FFD000F3",
	   highlight3: "#FF3D5AFE",

	   signal1: "#FFFF3D00",
	   signal2: "#FFFF9100",
	   signal3: "#FF00E676",

	   gradient1: (startColor: "#18FFFF", endColor: "#00E676"),
	   gradient2: (startColor: "#FFC246", endColor: "#FF9100"),
	   gradient3: (startColor: "#D000F3", endColor: "#FF3D00"),
	   gradient4: (startColor: "#3D5AFE", endColor: "#18FFFF"),
	   gradient5: (startColor: "#FF3D00", endColor: "#FF002B"),
	   gradient6: (startColor: "#FF9100", endColor: "#FF6600"),
	   gradient7: (startColor: "#00E676", endColor: "#00E6B0"),

	   backgroundGradient1: (startColor: "#000A12", endColor: "#242C33"),
	   backgroundGradient2: (startColor: "#263238", endColor: "#3E5059"),
	   backgroundGradient3: (startColor: "#4F5B62", endColor: "#5A6D78")

		) },
		{
			Theme.Indigo, new ThemeStyle(
	   background1: "#FF000051",
	   background2: "#FF001970",
	   background3: "#FF283593",

	   foreground: "#FFFFFFFF",

	   primary: "#FF18FFFF",
	   transparent: "#00000000",

	   highlight1: "#FFC6FF00",
	   highlight2: "#FFD000F5",
	   highlight3: "#FFFF7043",

	   signal1: "#FFFF3D00",
	   signal2: "#FFFFC400",
	   signal3: "#FF1DE9B6",

	   gradient1: (startColor: "#18FFFF", endColor: "#1DE9B6"),
	   gradient2: (startColor: "#C6FF00", endColor: "#FFC400"),
	   gradient3: (startColor: "#D000F5", endColor: "#FF7043"),
	   gradient4: (startColor: "#FF7043", endColor: "#FFC400"),
	   gradient5: (startColor: "#FF3D00", endColor: "#FF002B"),
	   gradient6: (startColor: "#FFC400", endColor: "#FFFF00"),
	   gradient7: (startColor: "#1DE9B6", endColor: "#1DE975"),

	   backgroundGradient1: (startColor: "#000051", endColor: "#00002B"),
	   backgroundGradient2: (startColor: "#001970", endColor: "#1B3285"),
	   backgroundGradient3: (startColor: "#283593", endColor: "#4653B6")

		) },
		{
			Theme.Petrol, new ThemeStyle(
	   background1: "#FF327788",
	   background2: "#FF2A6473",
	   background3: "#FF68A5B3",

	   foreground: "#FFFFFFFF",

	   primary: "#FFC6FF00",
	   transparent: "#00000000",

	   highlight1: "#FFFFC400",
	   highlight2: "#FF00FFFF",
	   highlight3: "#FFE254FF",

	   signal1: "#FFFF6E40",
	   signal2: "#FFFFEA00",
	   signal3: "#FF64FFDA",

	   gradient1: (startColor: "#C6FF00", endColor: "#FFC400"),
	   gradient2: (startColor: "#FFC400", endColor: "#FF6E40"),
	   gradient3: (startColor: "#00FFFF", endColor: "#64FFDA"),
	   gradient4: (startColor: "#E254FF", endColor: "#FF6E40"),
	   gradient5: (startColor: "#FF6E40", endColor: "#FF4053"),
	   gradient6: (startColor: "#FFEA00", endColor: "#EAFF00"),
	   gradient7: (startColor: "#64FFDA", endColor: "#64FFA5"),

	   backgroundGradient1: (startColor: "#327788", endColor: "#2E92AB"),
	   backgroundGradient2: (startColor: "#2A6473", endColor: "#245461"),
	   backgroundGradient3: (startColor: "#68A5B3", endColor: "#61B9CC")

		)
		},
	  {
			Theme.Aurora, new ThemeStyle(
	   background1: "#FF0F0826",
	   background2: "#FF190D40",
	   background3: "#FF3E3261",

	   foreground: "#FFFFFFFF",

	   primary: "#FF3DFFD0",
	   transparent: "#00000000",

	   highlight1: "#FFFF00D0",
	   highlight2: "#FFFF6A00",
	   highlight3: "#FF0040FF",

	   signal1: "#FFFE0055",
	   signal2: "#FFFFC400",
	   signal3: "#FF1DE924",

	   gradient1: (startColor: "#3DFFD0", endColor: "#1DE924"),
	   gradient2: (startColor: "#FF00D0", endColor: "#FE0055"),
	   gradient3: (startColor: "#FF6A00", endColor: "#FFC400"),
	   gradient4: (startColor: "#0040FF", endColor: "#7300FF"),
	   gradient5: (startColor: "#FE0055", endColor: "#FF2B00"),
	   gradient6: (startColor: "#FFC400", endColor: "#FFEE00"),
	   gradient7: (startColor: "#1DE924", endColor: "#1DE983"),
	   backgroundGradient1: (startColor: "#140B33", endColor: "#050014"),
	   backgroundGradient2: (startColor: "#190D40", endColor: "#231259"),
	   backgroundGradient3: (startColor: "#3E3261", endColor: "#4B3980")
		)
		},
		{
			Theme.Retro, new ThemeStyle(
	   background1: "#FF141E30",
	   background2: "#FF223147",
	   background3: "#FF404E69",

	   foreground: "#FFFFFFFF",

	   primary: "#FFFF9D7A",
	   transparent: "#00000000",

	   highlight1: "#FFAD85FF",
	   highlight2: "#FF77E6F7",
	   highlight3: "#FFFF7AC8",

	   signal1: "#FFFF6E7C",
	   signal2: "#FFDCFA78",
	   signal3: "#FF65F2AB",

	   gradient1: (startColor: "#FF9D7A", endColor: "#FF6E7C"),
	   gradient2: (startColor: "#AD85FF", endColor: "#FF7AC8"),
	   gradient3: (startColor: "#77E6F7", endColor: "#65F2AB"),
	   gradient4: (startColor: "#FF7AC8", endColor: "#FF6E7C"),
	   gradient5: (startColor: "#FE0055", endColor: "#F15145"),
	   gradient6: (startColor: "#DCFA78", endColor: "#F8E859"),
	   gradient7: (startColor: "#1DE924", endColor: "#99F95D"),

	   backgroundGradient1: (startColor: "#141E30", endColor: "#08101F"),
	   backgroundGradient2: (startColor: "#223147", endColor: "#2B3E59"),
	   backgroundGradient3: (startColor: "#404E69", endColor: "#495D85")

		)
		}
	};
	/// <summary>
	/// Parses a name into a Theme with Enum.TryParse, which is case-sensitive in this overload. For
	/// example, "Dark" gives Theme.Dark, while "dark", null or an unknown word all return
	/// DefaultTheme (Petrol unless reassigned).
	/// </summary>
	public static Theme GetThemeFromName(string themeName)
	{
		if (Enum.TryParse<Theme>(themeName, out Theme theme)) return theme;
		return DefaultTheme;
	}

	/// <summary>
	/// Resolves the active theme from the stored manifest. With no manifest or no Theme object it
	/// returns DefaultTheme without parsing. Every nested style property calls this on each read,
	/// so results follow the manifest's current ThemeName.
	/// </summary>
	private static Theme GetCurrentTheme()
	{
		if (_manifest?.Theme == null) return DefaultTheme;
		// A null ThemeName reaches TryParse, which returns false, so it also ends in DefaultTheme.
		return GetThemeFromName(_manifest.Theme.ThemeName);
	}

	/// <summary>
	/// Looks up a built-in palette directly, without consulting the manifest. The theme must have
	/// an entry in _colors, otherwise the dictionary indexer throws KeyNotFoundException.
	/// </summary>
	public static ThemeStyle GetThemeStyle(Theme theme)
	{
		return _colors[theme];
	}

	/// <summary>
	/// Returns the built-in palette of the current theme. The theme is resolved like
	/// GetCurrentTheme, but with an explicit IsNullOrEmpty check on the name before parsing. Only
	/// the manifest's theme name is read, never the color values stored on it.
	/// </summary>
	public static ThemeStyle GetCurrentThemeStyle()
	{
		if (_manifest?.Theme == null || _manifest.Theme.ThemeName.IsNullOrEmpty()) return _colors[DefaultTheme];
		// A name that fails to parse, such as "petrol" in lower case, falls through to the default
		// palette on the next line.
		if (Enum.TryParse(_manifest.Theme.ThemeName, out Theme theme)) return _colors[theme];
		return _colors[DefaultTheme];
	}

	/// <summary>
	/// Stores the manifest that all theme lookups read and replaces any previous one; passing null
	/// sends every lookup back to DefaultTheme. With setManifestDefaultColors true and a Theme
	/// present, eleven of the theme's color values are overwritten with the built-in palette named
	/// by its ThemeName, discarding any custom values already there.
	/// </summary>
	public static void SetManifest(ManifestInfo manifest, bool setManifestDefaultColors = false)
	{
		// Assigned before the copy below so that GetCurrentThemeStyle resolves the palette from
		// this new manifest rather than the previous one.
		_manifest = manifest;
		if (setManifestDefaultColors && _manifest?.Theme != null)
		{
			// Example: a ThemeName of "Dark" copies Background1 #FF000A12, Background2 #FF263238,
			// Foreground #FFFFFFFF, Primary #FF18FFFF and so on. Transparent and the gradient
			// pairs have no counterpart here and are not copied.
			ThemeStyle currentStyle = GetCurrentThemeStyle();

			_manifest.Theme.Background1 = currentStyle.Background1;
			_manifest.Theme.Background2 = currentStyle.Background2;
			_manifest.Theme.Background3 = currentStyle.Background3;

			_manifest.Theme.Foreground = currentStyle.Foreground;
			// Primary copied here is what Button.BorderColor, Button.BackgroundColor and
			// ChartColors read back from the manifest, so those outputs follow these defaults
			// until the manifest is edited.
			_manifest.Theme.Primary = currentStyle.Primary;

			_manifest.Theme.Highlight1 = currentStyle.Highlight1;
			_manifest.Theme.Highlight2 = currentStyle.Highlight2;
			_manifest.Theme.Highlight3 = currentStyle.Highlight3;

			_manifest.Theme.Signal1 = currentStyle.Signal1;
			_manifest.Theme.Signal2 = currentStyle.Signal2;
			_manifest.Theme.Signal3 = currentStyle.Signal3;
		}
	}

	#region Project Colors Extraction

	/// <summary>
	/// Extracts all project colors from the package and returns a list of categorized colors,
	/// a dictionary for locating properties, and a list of color properties.
	/// </summary>
	/// <param name="packageInfo">The package containing screens, styles, and manifest with theme information</param>
	/// <returns>A tuple containing: (categoryList, projectColors, colorProperties)</returns>
	public static (List<ProjectColorItem> categoryList, Dictionary<string, ProjectColorItem> projectColors, List<ColorProperty> colorProperties) ExtractProjectColors(PackageInfo packageInfo)
	{
		// Step 1: Extract color properties from manifest theme
		List<ColorProperty> colorProps = new List<ColorProperty>();
		// Theme color properties come only from the manifest's theme object, and
		// packageInfo.Manifest itself must not be null. Because GetProperties only adds properties
		// with at least one color, the First() call in the dictionary step below always finds a
		// value. Property names must be unique, because ToDictionary throws on a repeated key.
		// Theme colors go into that dictionary and the returned property list but are never
		// counted in the category list.
		if (packageInfo.Manifest.Theme != null)
			GetProperties(packageInfo.Manifest.Theme, colorProps);

		// Step 2: Create dictionary for color item lookups
		Dictionary<string, ProjectColorItem> projColors = colorProps.Select(cp => new KeyValuePair<string, ProjectColorItem>(cp.Property.Name,
			new ProjectColorItem(cp.Colors.First().Value, 1, cp.Title))
		).ToDictionary(x => x.Key, x => x.Value);

		// Step 3: Extract colors from all screens in parallel
		List<ColorProperty> screenColors = packageInfo.Screens.AsParallel().Select(screen =>
		{
			// Each screen fills its own list, so parallel workers never share one. Without
			// AsOrdered, PLINQ does not keep screen order in the flattened result; the frequency
			// counts computed below do not depend on that order.
			List<ColorProperty> colorProperties = new List<ColorProperty>();
			GetProperties(screen, colorProperties);
			return colorProperties;
		}).ToArray().SelectMany(a => a).ToList();

		// Step 4: Extract foreground colors from styles
		List<ColorProperty> styleColors = new List<ColorProperty>();
		// Styles are read sequentially, and every setter of every style is examined.
		foreach (StyleInfo styleInfo in packageInfo.Styles)
		{
			foreach (StyleSetterInfo setter in styleInfo.Setters)
			{
				// Only setters whose Property is "Foreground", in any casing, are collected; other
				// setters contribute no colors.
				if (setter.Property.Equals("Foreground", StringComparison.InvariantCultureIgnoreCase))
				{
					// The Value property is found by reflection so the ColorProperty carries a
					// PropertyInfo, as the ones built by GetProperties do. Unlike GetProperties,
					// setter.Value is used as written, with no named-color conversion, and no
					// converter or title is attached.
					PropertyInfo prop = setter.GetType().GetProperty("Value");
					// The colors dictionary holds the setter value as its only key, mapped to null
					// rather than to itself as in GetProperties.
					styleColors.Add(new ColorProperty(setter, prop, new Dictionary<string, string>
					{
						{ setter.Value, null}
					}, setter.Value, null, null));
				}
			}
		}

		// Step 5: Calculate color frequencies for each section
		var styleColorItems = styleColors
			.SelectMany(a => a.Colors)
			.GroupBy(a => a.Key, StringComparer.InvariantCultureIgnoreCase)
			.Select(a => new ProjectColorItem(a.Key, a.Count(), null))
			.OrderByDescending(a => a.Count)
			.ToList();

		// Counts how many color properties use each color, merging keys that differ only in case.
		// A color repeated within one property counts once, because GetProperties already removed
		// duplicates. Example: three screen properties with #FF3F51B5 and one with #ff3f51b5 give
		// a single item with Count 4, under the spelling grouped first. OrderByDescending is
		// stable, so equal counts keep their grouping order. Style items are counted the same way
		// just above.
		var screenColorItems = screenColors
			.SelectMany(a => a.Colors)
			.GroupBy(a => a.Key, StringComparer.InvariantCultureIgnoreCase)
			.Select(a => new ProjectColorItem(a.Key, a.Count(), null))
			.OrderByDescending(a => a.Count)
			.ToList();

		// Step 6: Remove screen colors that already appear in styles
		var screenColorItemsCopy = new List<ProjectColorItem>(screenColorItems);

		// Iterates a copy, because removing from the list that is being enumerated would throw
		// InvalidOperationException.
		foreach (ProjectColorItem colorItem in screenColorItemsCopy)
		{
			// The comparison ignores case, like the grouping above, so #FFFFFFFF in a style hides
			// #ffffffff from the screen list. The removed item's count is not added to the
			// matching style item.
			if (styleColorItems.Any(a => a.Color.Equals(colorItem.Color, StringComparison.InvariantCultureIgnoreCase)))
			{
				// Grouping made each screen color unique, so each style match removes at most one
				// item.
				screenColorItems.Remove(colorItem);
			}
		}

		// Step 7: Combine all color properties
		screenColors.AddRange(styleColors);
		// The returned property list holds screen properties first, then style setters, then
		// manifest theme properties. It therefore covers every place a color was found, including
		// theme colors that the category list leaves out.
		screenColors.AddRange(colorProps);

		// Step 8: Merge and organize category lists
		screenColorItems.InsertRange(0, styleColorItems);

		// The category list holds style colors ranked by count, followed by the remaining screen
		// colors ranked by count. Example: styles use #FFFFFFFF twice, and screens use #FFFFFFFF
		// five times and #FF263238 once. The result is #FFFFFFFF with Count 2, then #FF263238 with
		// Count 1.
		return (screenColorItems, projColors, screenColors);
	}

	/// <summary>
	/// Recursively extracts color properties from an InfoObject and its nested objects.
	/// </summary>
	/// <param name="infoObject">The information object to inspect for color properties</param>
	/// <param name="properties">The list to populate with discovered color properties</param>
	private static void GetProperties(InfoObject infoObject, List<ColorProperty> properties)
	{
		// Load declared properties for objects browsable in the property grid
		IList<string> declaredProps = null;
		// When the type passes InheritsOrImplements for IPropertyGridBrowsable, the names it
		// reports for the grid become a filter on which of its own properties may count as colors.
		// Other types have no filter and have every public property examined.
		if (infoObject.GetType().InheritsOrImplements(typeof(IPropertyGridBrowsable)))
		{
			// Each reported item is cast to string, so GetPropertiesForGrid must return names
			// only.
			declaredProps = ((IPropertyGridBrowsable)infoObject).GetPropertiesForGrid(false).Cast<string>().ToList();
		}

		// Iterate through all object properties
		foreach (PropertyInfo property in infoObject.GetType().GetProperties())
		{
			// Check if this is a collection of InfoObjects
			if (property.PropertyType.BaseType.IsGenericType &&
				property.PropertyType.BaseType.GetGenericTypeDefinition() == typeof(InfoObjectCollection<>) &&
				property.PropertyType.BaseType.GetGenericArguments()[0].IsSubclassOf(typeof(InfoObject)))
			{
				// A collection is recognized only when the property type's direct base type is
				// InfoObjectCollection<T> with T deriving from InfoObject. A type two levels below
				// InfoObjectCollection<T> is not walked. The value is read through IList and each
				// element is visited in order.
				IList enumerable = (IList)property.GetValue(infoObject);
				foreach (object item in enumerable)
				{
					// Only elements whose type strictly derives from InfoObject are walked. An
					// element of exactly InfoObject, or of an unrelated type, is skipped.
					if (item.GetType().IsSubclassOf(typeof(InfoObject)))
					{
						// Recursion appends into the same list, so colors found in nested elements
						// come before any later color properties of this object.
						GetProperties((InfoObject)item, properties);
					}
				}
			}

			// Check if this is a nested InfoObject
			if (property.PropertyType.IsSubclassOf(typeof(InfoObject)))
			{
				// Nested objects are walked before the declared-name filter is applied, so a
				// nested object is searched even when its property is hidden from the grid.
				object value = property.GetValue(infoObject);
				// A null nested object skips the rest of this iteration, including the color check
				// below.
				if (value == null) continue;
				GetProperties((InfoObject)value, properties);
			}

			// Skip properties not in declared list
			if (declaredProps is not null && declaredProps.Count > 0)
			{
				// A missing or empty list means no filter. Otherwise names are matched ignoring
				// case, and properties outside the list are skipped even if they carry
				// ProjectColorAttribute.
				if (!declaredProps.Contains(property.Name, StringComparison.OrdinalIgnoreCase)) continue;
			}

			// Check for ProjectColorAttribute to identify color properties
			if (Attribute.IsDefined(property, typeof(ProjectColorAttribute)))
			{
				// A null value yields no ColorProperty, so unset colors are neither counted nor
				// listed.
				object value = property.GetValue(infoObject);
				if (value is null) continue;

				// Reads the first ProjectColorAttribute declared on the property to get its
				// converter type and Title.
				ProjectColorAttribute colorAttr = property.GetCustomAttributes(typeof(ProjectColorAttribute), false)[0] as ProjectColorAttribute;

				IProjectColorPropertyConvertor convertor = null;
				if (colorAttr.ConvertorType != null)
				{
					// A new converter instance is created for each color property through its
					// parameterless constructor. It is stored in the ColorProperty along with the
					// colors it produced.
					convertor = (IProjectColorPropertyConvertor)Activator.CreateInstance(colorAttr.ConvertorType);
				}

				// Without a converter, the value itself is the single color and must be a string.
				// With a converter, one value may produce several colors.
				List<string> rawColors = convertor is null ? [(string)value] : convertor.GetColors(value);

				// A converter that returns null or an empty list makes the property contribute
				// nothing. This keeps every stored ColorProperty non-empty.
				if (rawColors is null || rawColors.Count == 0) continue;

				// Normalize color formats
				for (int i = 0; i < rawColors.Count; i++)
				{
					string col = rawColors[i];
					// Color.FromName gives a zero ARGB for a name it does not know, including hex
					// strings, so those are left unchanged. A known name is replaced by its ARGB
					// int in hexadecimal. For example, "Red" is 0xFFFF0000, a negative int that
					// prints in two's complement as ffff0000, giving "#ffff0000". A string such as
					// "#FF3F51B5" stays as written.
					int argb = Color.FromName(col).ToArgb();
					if (argb != 0)
						col = "#" + $"{argb:x6}";
					// The result is written back in place, so the normalized list feeds the
					// dictionary below.
					rawColors[i] = col;
				}

				// Remove duplicate colors
				Dictionary<string, string> colors = rawColors
					.Distinct(StringComparer.InvariantCultureIgnoreCase)
					.ToDictionary(item => item, item => item);

				// Distinct keeps the first spelling among colors that differ only in case, and
				// each key maps to itself. The ColorProperty keeps the owning object, the
				// PropertyInfo, these colors, the raw value cast to string, the converter and the
				// attribute title.
				properties.Add(new ColorProperty(infoObject, property, colors, (string)value,
					convertor, colorAttr.Title));
			}

		}
	}

	#endregion

	/// <summary>
	/// Immutable palette for one theme. The setters are private and only the constructor assigns
	/// them. Solid colors are strings, and gradients are (start, end) tuples of strings.
	/// </summary>
	public class ThemeStyle
	{
		/// <summary>
		/// Builds a per-theme array by reading the named string property from each style, in the
		/// collection's enumeration order. Null or empty input gives an empty array. The name must
		/// refer to a string property; the nested classes pass nameof so renames stay in step.
		/// </summary>
		public static string[] GetColorArray(ICollection<ThemeStyle> styles, string propertyName)
		{
			if (styles == null || styles.Count == 0)
				return [];
			PropertyInfo propInfo = typeof(ThemeStyle).GetProperty(propertyName);
			return styles.Select(style => (string)propInfo.GetValue(style)).ToArray();
		}

		/// <summary>
		/// Works like GetColorArray but for a gradient tuple property, producing one formatted
		/// string per style. The boxed property value unboxes as a (string, string) pair because
		/// the named tuple is a ValueTuple&lt;string, string&gt;.
		/// </summary>
		public static string[] GetGradientArray(ICollection<ThemeStyle> styles, string propertyName)
		{
			if (styles == null || styles.Count == 0)
				return [];
			PropertyInfo propInfo = typeof(ThemeStyle).GetProperty(propertyName);
			return styles.Select(style =>
			{
				(string, string) gradient = ((string, string))propInfo.GetValue(style);
				// Example: Petrol's Gradient1 (#C6FF00, #FFC400) becomes
				// "1,0.5|0,0.5|0,#C6FF00|1,#FFC400".
				return $"1,0.5|0,0.5|0,{gradient.Item1}|1,{gradient.Item2}";
			}).ToArray();
		}

		/// <summary>
		/// Every color is a required argument, so each table entry in _colors must supply all
		/// twenty-two values.
		/// </summary>
		public ThemeStyle(string background1, string background2, string background3, string foreground,
						string primary, string transparent, string highlight1, string highlight2, string highlight3,
						string signal1, string signal2, string signal3,
						(string startColor, string endColor) gradient1, (string startColor, string endColor) gradient2,
						(string startColor, string endColor) gradient3, (string startColor, string endColor) gradient4,
						(string startColor, string endColor) gradient5, (string startColor, string endColor) gradient6,
						(string startColor, string endColor) gradient7,
						(string startColor, string endColor) backgroundGradient1, (string startColor, string endColor) backgroundGradient2,
						(string startColor, string endColor) backgroundGradient3)
		{
			Background1 = background1;
			Background2 = background2;
			Background3 = background3;

			Foreground = foreground;
			Primary = primary;
			Transparent = transparent;

			Highlight1 = highlight1;
			Highlight2 = highlight2;
			Highlight3 = highlight3;

			Signal1 = signal1;
			Signal2 = signal2;
			Signal3 = signal3;

			Gradient1 = gradient1;
			Gradient2 = gradient2;
			Gradient3 = gradient3;
			Gradient4 = gradient4;
			Gradient5 = gradient5;
			Gradient6 = gradient6;
			Gradient7 = gradient7;

			BackgroundGradient1 = backgroundGradient1;
			BackgroundGradient2 = backgroundGradient2;
			BackgroundGradient3 = backgroundGradient3;
		}

		/// <summary>
		/// Background1 to 3, Foreground, Primary, Highlight1 to 3 and Signal1 to 3 are the values
		/// SetManifest copies into a manifest theme and ChartColors falls back to.
		/// </summary>
		public string Background1 { get; private set; }
		public string Background2 { get; private set; }
		public string Background3 { get; private set; }
		public string Foreground { get; private set; }
		public string Primary { get; private set; }
		public string Transparent { get; private set; }

		public string Signal1 { get; private set; }
		public string Signal2 { get; private set; }
		public string Signal3 { get; private set; }

		public string Highlight1 { get; private set; }
		public string Highlight2 { get; private set; }
		public string Highlight3 { get; private set; }

		/// <summary>
		/// Gradient ends are six-digit #RRGGBB strings without alpha, unlike the eight-digit solid
		/// colors above.
		/// </summary>
		public (string startColor, string endColor) Gradient1 { get; private set; }
		public (string startColor, string endColor) Gradient2 { get; private set; }
		public (string startColor, string endColor) Gradient3 { get; private set; }
		public (string startColor, string endColor) Gradient4 { get; private set; }
		public (string startColor, string endColor) Gradient5 { get; private set; }
		public (string startColor, string endColor) Gradient6 { get; private set; }
		public (string startColor, string endColor) Gradient7 { get; private set; }
		public (string startColor, string endColor) BackgroundGradient1 { get; private set; }
		public (string startColor, string endColor) BackgroundGradient2 { get; private set; }
		public (string startColor, string endColor) BackgroundGradient3 { get; private set; }

		/// <summary>
		/// Drops the opaque alpha prefix to give six-digit colors, in the order Primary, Highlight1
		/// to 3, then Signal1 to 3. Example: Petrol's Primary #FFC6FF00 becomes #C6FF00. A value
		/// whose alpha is not FF keeps all eight digits, because Replace then finds no "#FF".
		/// </summary>
		public string[] GetFadeColors()
		{
			return new[] { Primary.Replace("#FF", "#"), Highlight1.Replace("#FF", "#"), Highlight2.Replace("#FF", "#"), Highlight3.Replace("#FF", "#"), Signal1.Replace("#FF", "#"), Signal2.Replace("#FF", "#"), Signal3.Replace("#FF", "#") };
		}

		/// <summary>
		/// Returns the seven accent gradients in order, as a new list on each call, so callers may
		/// change it freely.
		/// </summary>
		public List<(string startColor, string endColor)> GetGradiants()
		{
			return new List<(string startColor, string endColor)>()
			{
				Gradient1,
				Gradient2,
				Gradient3,
				Gradient4,
				Gradient5,
				Gradient6,
				Gradient7
			};
		}

		/// <summary>
		/// Returns the three background gradients. In every built-in theme except Aurora's first
		/// one, each starts at the matching Background color without its alpha.
		/// </summary>
		public List<(string startColor, string endColor)> GetBackgroundGradiants()
		{
			return new List<(string startColor, string endColor)>()
			{
				BackgroundGradient1,
				BackgroundGradient2,
				BackgroundGradient3
			};
		}
	}

	#region Screen/Window
	/// <summary>
	/// Helper methods to set Screen/Window themed styles.
	/// </summary>
	internal static class Screen
	{
		/// <summary>
		/// Hand-written in enum order. The Light slot is WHITE, which is the same string as Light's
		/// Background1, so every slot equals that theme's Background1.
		/// </summary>
		private static readonly string[] _background = new[]{
			WHITE,
			_colors[Theme.Dark].Background1,
			_colors[Theme.Indigo].Background1,
			_colors[Theme.Petrol].Background1,
			_colors[Theme.Aurora].Background1,
			_colors[Theme.Retro].Background1
		};

		/// <summary>
		/// Indexes by the numeric Theme value; for example, Petrol (3) gives #FF327788.
		/// </summary>
		public static string Background => _background[(int)GetCurrentTheme()];
	}
	#endregion

	#region TableGrid
	/// <summary>
	/// Helper methods to set TableGrid controls themed styles.
	/// </summary>
	internal static class TableGrid
	{
		/// <summary>
		/// Each array has one slot per _colors entry and is indexed by the numeric Theme value.
		/// Arrays built with Repeat hold the same value in every theme, so only the color arrays
		/// change when the theme changes.
		/// </summary>
		private static readonly string[] _headerFont = Enumerable.Repeat("header3", _colors.Count).ToArray();
		private static readonly string[] _bodyFont = Enumerable.Repeat("default", _colors.Count).ToArray();
		private static readonly string[] _headerBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		private static readonly string[] _bodyBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		/// <summary>
		/// Fixed values in enum order: Light uses black with a #96 alpha, and the five dark themes
		/// use white with it. The row colors below use the lower #50 alpha.
		/// </summary>
		private static readonly string[] _activeCellColor = new string[] { "#96000000", "#96FFFFFF", "#96FFFFFF", "#96FFFFFF", "#96FFFFFF", "#96FFFFFF" };
		private static readonly string[] _activeRowColor = new string[] { "#50000000", "#50FFFFFF", "#50FFFFFF", "#50FFFFFF", "#50FFFFFF", "#50FFFFFF" };
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly string[] _borderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		private static readonly int[] _borderSize = Enumerable.Repeat(2, _colors.Count).ToArray();
		private static readonly int[] _cornerRadius = Enumerable.Repeat(20, _colors.Count).ToArray();
		private static readonly ThicknessInfo[] _cellPadding = Enumerable.Repeat(new ThicknessInfo(20, 15, 20, 10), _colors.Count).ToArray();
		private static readonly bool[] _showHeader = Enumerable.Repeat(true, _colors.Count).ToArray();
		private static readonly bool[] _showBorder = Enumerable.Repeat(true, _colors.Count).ToArray();
		private static readonly bool[] _showVerticalLines = Enumerable.Repeat(false, _colors.Count).ToArray();
		private static readonly bool[] _showHorizontalLines = Enumerable.Repeat(false, _colors.Count).ToArray();

		/// <summary>
		/// Every property resolves the current theme on each read, so a later SetManifest call
		/// changes the next result without rebuilding these arrays.
		/// </summary>
		public static string HeaderFont => _headerFont[(int)GetCurrentTheme()];
		public static string BodyFont => _bodyFont[(int)GetCurrentTheme()];
		public static string HeaderBackground => _headerBackground[(int)GetCurrentTheme()];
		public static string BodyBackground => _bodyBackground[(int)GetCurrentTheme()];
		public static string ActiveCellColor => _activeCellColor[(int)GetCurrentTheme()];
		public static string ActiveRowColor => _activeRowColor[(int)GetCurrentTheme()];
		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
		public static int CornerRadius => _cornerRadius[(int)GetCurrentTheme()];
		public static ThicknessInfo CellPadding => _cellPadding[(int)GetCurrentTheme()];
		public static bool ShowHeader => _showHeader[(int)GetCurrentTheme()];
		public static bool ShowBorder => _showBorder[(int)GetCurrentTheme()];
		public static bool ShowVerticalLines => _showVerticalLines[(int)GetCurrentTheme()];
		public static bool ShowHorizontalLines => _showHorizontalLines[(int)GetCurrentTheme()];
	}
	#endregion

	#region Icon
	/// <summary>
	/// Helper methods to set Icon themed colors.
	/// </summary>
	internal static class Icon
	{
		/// <summary>
		/// Color1 is the theme's Primary and Color2 is its Background3, both taken from the
		/// built-in palette.
		/// </summary>
		private static readonly string[] _color1 = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly string[] _color2 = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));

		public static string Color1 => _color1[(int)GetCurrentTheme()];
		public static string Color2 => _color2[(int)GetCurrentTheme()];
	}
	#endregion

	#region Button
	/// <summary>
	/// Helper methods to set Button themed styles.
	/// </summary>
	internal static class Button
	{
		private static readonly string[] _font = Enumerable.Repeat("button", _colors.Count).ToArray();
		/// <summary>
		/// Light gets a filled button: Primary background, transparent border and size 0 in
		/// _borderSize. The other themes get an outlined button: transparent background with a
		/// Primary border of size 3.
		/// </summary>
		private static readonly string[] _backgroundColor = new string[] { _colors[Theme.Light].Primary, _colors[Theme.Dark].Transparent, _colors[Theme.Indigo].Transparent, _colors[Theme.Petrol].Transparent, _colors[Theme.Aurora].Transparent, _colors[Theme.Retro].Transparent };
		private static readonly string[] _borderColor = new string[] { _colors[Theme.Light].Transparent, _colors[Theme.Dark].Primary, _colors[Theme.Indigo].Primary, _colors[Theme.Petrol].Primary, _colors[Theme.Aurora].Primary, _colors[Theme.Retro].Primary };
		private static readonly int[] _borderSize = new int[] { 0, 3, 3, 3, 3, 3 };
		private static readonly int[] _cornerRadius = Enumerable.Repeat(20, _colors.Count).ToArray();

		public static string BorderColor
		{
			get
			{
				// When a manifest theme exists, Dark (1) and Petrol (3) take the manifest's own
				// Primary as the border, so an edited or copied Primary shows there. Indigo,
				// Aurora and Retro keep the built-in Primary, and Light keeps its transparent
				// border.
				int index = (int)GetCurrentTheme();
				if (_manifest?.Theme == null) return _borderColor[index];
				if (index == 1 || index == 3) return _manifest.Theme.Primary;
				return _borderColor[index];
			}
		}

		public static string Font => _font[(int)GetCurrentTheme()];

		public static string BackgroundColor
		{
			get
			{
				int index = (int)GetCurrentTheme();
				// For Light (0) with a manifest theme, the fill follows the manifest's Primary.
				// Every other case uses the table, which is transparent for the outlined themes.
				return index is 0 && _manifest?.Theme != null ? _manifest.Theme.Primary : _backgroundColor[index];
			}
		}

		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];

		public static int CornerRadius => _cornerRadius[(int)GetCurrentTheme()];
	}
	#endregion

	#region Fonts
	/// <summary>
	/// Helper methods to set themed font styles.
	/// </summary>
	internal static class Fonts
	{
		/// <summary>
		/// Shared by every text style below: two weight names and one family name.
		/// </summary>
		private const string FONTWEIGHTNORMAL = "Normal";
		private const string FONTWEIGHTBOLD = "Bold";
		private const string FONTFAMILY = "Segoe UI";

		internal static class Button
		{
			/// <summary>
			/// Light's filled button gets white text. The outlined themes use the built-in Primary,
			/// without the manifest override that Button.BorderColor applies.
			/// </summary>
			private static readonly string[] _color = new string[] { WHITE, _colors[Theme.Dark].Primary, _colors[Theme.Indigo].Primary, _colors[Theme.Petrol].Primary, _colors[Theme.Aurora].Primary, _colors[Theme.Retro].Primary };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTNORMAL, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(32, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}

		internal static class Default
		{
			/// <summary>
			/// Light uses its Foreground and the five dark themes use white, at size 32 with normal
			/// weight.
			/// </summary>
			private static readonly string[] _color = new string[] { _colors[Theme.Light].Foreground, WHITE, WHITE, WHITE, WHITE, WHITE };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTNORMAL, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(32, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}

		internal static class Header1
		{
			/// <summary>
			/// Header1 is bold at 70. It uses Light's Primary on Light and white elsewhere, making
			/// it the only heading colored by Primary on Light.
			/// </summary>
			private static readonly string[] _color = new string[] { _colors[Theme.Light].Primary, WHITE, WHITE, WHITE, WHITE, WHITE };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTBOLD, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(70, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}

		internal static class Header2
		{
			/// <summary>
			/// Bold at 42, with Light's Foreground on Light and white elsewhere.
			/// </summary>
			private static readonly string[] _color = new string[] { _colors[Theme.Light].Foreground, WHITE, WHITE, WHITE, WHITE, WHITE };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTBOLD, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(42, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}

		internal static class Header3
		{
			/// <summary>
			/// Bold at 32, the same size as Default. TableGrid names "header3" as its header font.
			/// </summary>
			private static readonly string[] _color = new string[] { _colors[Theme.Light].Foreground, WHITE, WHITE, WHITE, WHITE, WHITE };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTBOLD, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(32, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}

		internal static class Small
		{
			/// <summary>
			/// The smallest style, at 20 with normal weight, colored like Default.
			/// </summary>
			private static readonly string[] _color = new string[] { _colors[Theme.Light].Foreground, WHITE, WHITE, WHITE, WHITE, WHITE };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTNORMAL, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(20, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}

		internal static class Subtitle
		{
			/// <summary>
			/// Light, Dark and Indigo use Primary, while Petrol, Aurora and Retro use Highlight1.
			/// </summary>
			private static readonly string[] _color = new string[] { _colors[Theme.Light].Primary, _colors[Theme.Dark].Primary, _colors[Theme.Indigo].Primary, _colors[Theme.Petrol].Highlight1, _colors[Theme.Aurora].Highlight1, _colors[Theme.Retro].Highlight1 };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTNORMAL, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(20, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}

		internal static class Title
		{
			/// <summary>
			/// Light's slot takes Dark's Background1, #FF000A12, which is the same string as
			/// Light's Foreground. The others are white.
			/// </summary>
			private static readonly string[] _color = new string[] { _colors[Theme.Dark].Background1, WHITE, WHITE, WHITE, WHITE, WHITE };
			private static readonly string[] _fontWeight = Enumerable.Repeat(FONTWEIGHTNORMAL, _colors.Count).ToArray();
			private static readonly int[] _fontSize = Enumerable.Repeat(25, _colors.Count).ToArray();
			private static readonly string[] _fontFamily = Enumerable.Repeat(FONTFAMILY, _colors.Count).ToArray();

			public static string Color => _color[(int)GetCurrentTheme()];
			public static int FontSize => _fontSize[(int)GetCurrentTheme()];
			public static string FontWeight => _fontWeight[(int)GetCurrentTheme()];
			public static string FontFamily => _fontFamily[(int)GetCurrentTheme()];
		}
	}
	#endregion

	#region Rectangle
	/// <summary>
	/// Helper methods to set Rectangle themed styles.
	/// </summary>
	internal static class Rectangle
	{
		/// <summary>
		/// Rectangles fill with Background2 and have a transparent border of size 0 with radius 20
		/// in every theme.
		/// </summary>
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background2));
		private static readonly string[] _borderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly int[] _borderSize = Enumerable.Repeat(0, _colors.Count).ToArray();
		private static readonly int[] _borderRadius = Enumerable.Repeat(20, _colors.Count).ToArray();

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
		public static int BorderRadius => _borderRadius[(int)GetCurrentTheme()];
	}
	#endregion

	#region Line
	/// <summary>
	/// Helper methods to set Line themed general properties.
	/// </summary>
	internal static class Line
	{
		/// <summary>
		/// Lines take Background3 at size 2 in every theme.
		/// </summary>
		private static readonly string[] _lineColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		private static readonly int[] _lineSize = Enumerable.Repeat(2, _colors.Count).ToArray();

		public static string LineColor => _lineColor[(int)GetCurrentTheme()];
		public static int LineSize => _lineSize[(int)GetCurrentTheme()];
	}
	#endregion

	#region Shapes
	/// <summary>
	/// Helper methods to set Shapes themed styles.
	/// </summary>
	internal static class Shapes
	{
		/// <summary>
		/// Same fill and border scheme as Rectangle, without a radius.
		/// </summary>
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background2));
		private static readonly string[] _borderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly int[] _borderSize = Enumerable.Repeat(0, _colors.Count).ToArray();

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
	}
	#endregion

	#region LinearGauge
	/// <summary>
	/// Helper methods to set LinearGauge themed styles.
	/// </summary>
	internal static class LinearGauge
	{
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly int[] _barWidth = Enumerable.Repeat(25, _colors.Count).ToArray();
		private static readonly int[] _radius = Enumerable.Repeat(13, _colors.Count).ToArray();
		private static readonly string[] _emptyBarColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		/// <summary>
		/// The filled bar gets the Gradient1 string from GetGradientArray, for example
		/// "1,0.5|0,0.5|0,#18FFFF|1,#00E676" on Dark. The empty bar shows Background3.
		/// </summary>
		private static readonly string[] _filledBarColor = ThemeStyle.GetGradientArray(_colors.Values, nameof(ThemeStyle.Gradient1));

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static int BarWidth => _barWidth[(int)GetCurrentTheme()];
		public static int Radius => _radius[(int)GetCurrentTheme()];
		public static string EmptyBarColor => _emptyBarColor[(int)GetCurrentTheme()];
		public static string FilledBarColor => _filledBarColor[(int)GetCurrentTheme()];
	}
	#endregion

	#region CircularGauge
	/// <summary>
	/// Helper methods to set CircularGauge themed styles.
	/// </summary>
	internal static class CircularGauge
	{
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly int[] _barWidth = Enumerable.Repeat(25, _colors.Count).ToArray();
		private static readonly SfGaugeHeaderAlignment[] _valueAlignment = Enumerable.Repeat(SfGaugeHeaderAlignment.Center, _colors.Count).ToArray();
		private static readonly string[] _emptyBarColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		/// <summary>
		/// Same Gradient1 string as LinearGauge's filled bar, so both gauges match within a theme.
		/// </summary>
		private static readonly string[] _filledBarColor = ThemeStyle.GetGradientArray(_colors.Values, nameof(ThemeStyle.Gradient1));
		/// <summary>
		/// The needle is hidden in every theme, but its Primary color and size 15 are still
		/// supplied.
		/// </summary>
		private static readonly bool[] _showNeedle = Enumerable.Repeat(false, _colors.Count).ToArray();
		private static readonly string[] _needleColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly int[] _needleSize = Enumerable.Repeat(15, _colors.Count).ToArray();

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static int BarWidth => _barWidth[(int)GetCurrentTheme()];
		public static SfGaugeHeaderAlignment ValueAlignment => _valueAlignment[(int)GetCurrentTheme()];
		public static string EmptyBarColor => _emptyBarColor[(int)GetCurrentTheme()];
		public static string FilledBarColor => _filledBarColor[(int)GetCurrentTheme()];
		public static bool ShowNeedle => _showNeedle[(int)GetCurrentTheme()];
		public static string NeedleColor => _needleColor[(int)GetCurrentTheme()];
		public static int NeedleSize => _needleSize[(int)GetCurrentTheme()];
	}
	#endregion

	#region SignalBlock
	/// <summary>
	/// Helper methods to set SignalBlock themed styles.
	/// </summary>
	internal static class SignalBlock
	{
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly string[] _blockBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly string[] _blockBorderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly int[] _blockBorderThickness = Enumerable.Repeat(0, _colors.Count).ToArray();
		private static readonly int[] _blockBorderRadius = Enumerable.Repeat(20, _colors.Count).ToArray();
		private static readonly int[] _blockMinimumSpacing = Enumerable.Repeat(10, _colors.Count).ToArray();
		private static readonly string[] _signalBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly int[] _signalBorderThickness = Enumerable.Repeat(4, _colors.Count).ToArray();
		private static readonly int[] _signalBorderPadding = Enumerable.Repeat(8, _colors.Count).ToArray();
		/// <summary>
		/// Red, yellow and green map to Signal1, Signal2 and Signal3. For Petrol these are
		/// #FFFF6E40, #FFFFEA00 and #FF64FFDA.
		/// </summary>
		private static readonly string[] _redSignal = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Signal1));
		private static readonly string[] _yellowSignal = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Signal2));
		private static readonly string[] _greenSignal = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Signal3));

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static string BlockBackground => _blockBackground[(int)GetCurrentTheme()];
		public static string BlockBorderColor => _blockBorderColor[(int)GetCurrentTheme()];
		public static int BlockBorderThickness => _blockBorderThickness[(int)GetCurrentTheme()];
		public static int BlockBorderRadius => _blockBorderRadius[(int)GetCurrentTheme()];
		public static int BlockMinimumSpacing => _blockMinimumSpacing[(int)GetCurrentTheme()];
		public static string SignalBackground => _signalBackground[(int)GetCurrentTheme()];
		public static int SignalBorderThickness => _signalBorderThickness[(int)GetCurrentTheme()];
		public static int SignalBorderPadding => _signalBorderPadding[(int)GetCurrentTheme()];
		public static string RedSignal => _redSignal[(int)GetCurrentTheme()];
		public static string YellowSignal => _yellowSignal[(int)GetCurrentTheme()];
		public static string GreenSignal => _greenSignal[(int)GetCurrentTheme()];
	}
	#endregion

	#region TextBox
	/// <summary>
	/// Helper methods to set TextBox themed styles.
	/// </summary>
	internal static class TextBox
	{
		/// <summary>
		/// The inner area uses Background1, so on Light it is white, and the border is Primary at
		/// size 3.
		/// </summary>
		private static readonly string[] _innerBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background1));
		private static readonly string[] _borderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly int[] _borderSize = Enumerable.Repeat(3, _colors.Count).ToArray();
		private static readonly int[] _cornerRadius = Enumerable.Repeat(20, _colors.Count).ToArray();

		public static string InnerBackground => _innerBackground[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
		public static int CornerRadius => _cornerRadius[(int)GetCurrentTheme()];
	}
	#endregion

	#region TextBlock
	/// <summary>
	/// Helper methods to set TextBlock themed styles.
	/// </summary>
	internal static class TextBlock
	{
		/// <summary>
		/// Text blocks stay transparent in every theme.
		/// </summary>
		private static readonly string[] _background = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));

		public static string Background => _background[(int)GetCurrentTheme()];
	}
	#endregion

	#region DropDown
	/// <summary>
	/// Helper methods to set DropDown themed styles.
	/// </summary>
	internal static class DropDown
	{
		private static readonly string[] _innerBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background1));
		/// <summary>
		/// Light and Dark use Primary for the border, while Indigo, Petrol, Aurora and Retro use
		/// Background3.
		/// </summary>
		private static readonly string[] _borderColor = new string[] { _colors[Theme.Light].Primary, _colors[Theme.Dark].Primary, _colors[Theme.Indigo].Background3, _colors[Theme.Petrol].Background3, _colors[Theme.Aurora].Background3, _colors[Theme.Retro].Background3 };
		private static readonly int[] _borderSize = Enumerable.Repeat(3, _colors.Count).ToArray();
		private static readonly int[] _cornerRadius = Enumerable.Repeat(20, _colors.Count).ToArray();

		public static string InnerBackground => _innerBackground[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
		public static int CornerRadius => _cornerRadius[(int)GetCurrentTheme()];
	}
	#endregion

	#region ToggleSwitch
	/// <summary>
	/// Helper methods to set ToggleSwitch themed styles.
	/// </summary>
	internal static class ToggleSwitch
	{
		/// <summary>
		/// The dot uses Background1, the active track uses Primary and the inactive track uses
		/// Background3, with no border.
		/// </summary>
		private static readonly string[] _dotColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background1));
		private static readonly string[] _borderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly string[] _colorActive = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly string[] _colorInactive = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		private static readonly int[] _borderSize = Enumerable.Repeat(0, _colors.Count).ToArray();

		public static string DotColor => _dotColor[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static string ColorActive => _colorActive[(int)GetCurrentTheme()];
		public static string ColorInactive => _colorInactive[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
	}
	#endregion

	#region CheckBox
	/// <summary>
	/// Helper methods to set CheckBox themed styles.
	/// </summary>
	internal static class CheckBox
	{
		/// <summary>
		/// Primary as the main color and Background1 as the secondary one.
		/// </summary>
		private static readonly string[] _primaryColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly string[] _secondaryColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background1));

		public static string PrimaryColor => _primaryColor[(int)GetCurrentTheme()];
		public static string SecondaryColor => _secondaryColor[(int)GetCurrentTheme()];
	}
	#endregion

	#region DatePicker
	/// <summary>
	/// Helper methods to set DatePicker themed styles.
	/// </summary>
	internal static class DatePicker
	{
		/// <summary>
		/// Background1 fill with a Primary border of size 3.
		/// </summary>
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background1));
		private static readonly string[] _borderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly int[] _borderSize = Enumerable.Repeat(3, _colors.Count).ToArray();

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
	}
	#endregion

	#region TimePicker
	/// <summary>
	/// Helper methods to set TimePicker themed styles.
	/// </summary>
	internal static class TimePicker
	{
		/// <summary>
		/// Same scheme as DatePicker.
		/// </summary>
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background1));
		private static readonly string[] _borderColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly int[] _borderSize = Enumerable.Repeat(3, _colors.Count).ToArray();

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static string BorderColor => _borderColor[(int)GetCurrentTheme()];
		public static int BorderSize => _borderSize[(int)GetCurrentTheme()];
	}
	#endregion

	#region RadioButton
	/// <summary>
	/// Helper methods to set RadioButton themed styles.
	/// </summary>
	internal static class RadioButton
	{
		/// <summary>
		/// Unlike CheckBox, the secondary color is transparent.
		/// </summary>
		private static readonly string[] _primaryColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly string[] _secondaryColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));

		public static string PrimaryColor => _primaryColor[(int)GetCurrentTheme()];
		public static string SecondaryColor => _secondaryColor[(int)GetCurrentTheme()];
	}
	#endregion

	#region Slider
	/// <summary>
	/// Helper methods to set Slider themed styles.
	/// </summary>
	internal static class Slider
	{
		/// <summary>
		/// The filled part, knob and ticks all use Primary, and the empty part uses Background3.
		/// </summary>
		private static readonly string[] _emptyBarColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		private static readonly string[] _filledBarColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly string[] _knobColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));
		private static readonly string[] _tickColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));

		public static string EmptyBarColor => _emptyBarColor[(int)GetCurrentTheme()];
		public static string FilledBarColor => _filledBarColor[(int)GetCurrentTheme()];
		public static string KnobColor => _knobColor[(int)GetCurrentTheme()];
		public static string TickColor => _tickColor[(int)GetCurrentTheme()];
	}
	#endregion

	#region SfChartAxis
	/// <summary>
	/// Helper methods to set SfChartAxis themed styles.
	/// </summary>
	internal static class SfChartAxis
	{
		private static readonly string[] _gridlinesStroke = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		private static readonly int[] _gridlinesStrokeThickness = Enumerable.Repeat(2, _colors.Count).ToArray();
		/// <summary>
		/// Axis lines use one fixed gray at thickness 1 in every theme; only the gridlines follow
		/// Background3.
		/// </summary>
		private static readonly string[] _lineStroke = Enumerable.Repeat("#FFABABAB", _colors.Count).ToArray();
		private static readonly int[] _lineStrokeThickness = Enumerable.Repeat(1, _colors.Count).ToArray();

		public static string GridlinesStroke => _gridlinesStroke[(int)GetCurrentTheme()];
		public static int GridlinesStrokeThickness => _gridlinesStrokeThickness[(int)GetCurrentTheme()];
		public static string LineStroke => _lineStroke[(int)GetCurrentTheme()];
		public static int LineStrokeThickness => _lineStrokeThickness[(int)GetCurrentTheme()];
	}
	#endregion

	#region SfChartAdornmentMarker
	/// <summary>
	/// Helper methods to set SfChartAdornmentMarker themed styles.
	/// </summary>
	internal static class SfChartAdornmentMarker
	{
		/// <summary>
		/// Light uses opaque black and the five dark themes use white.
		/// </summary>
		private static readonly string[] _symbolInterior = new string[] { "#FF000000", WHITE, WHITE, WHITE, WHITE, WHITE };
		private static readonly string[] _symbolStroke = new string[] { "#FF000000", WHITE, WHITE, WHITE, WHITE, WHITE };

		public static string SymbolInterior => _symbolInterior[(int)GetCurrentTheme()];
		public static string SymbolStroke => _symbolStroke[(int)GetCurrentTheme()];
	}
	#endregion

	#region SfChartAdornmentLabel
	/// <summary>
	/// Helper methods to set SfChartAdornmentLabel themed styles.
	/// </summary>
	internal static class SfChartAdornmentLabel
	{
		/// <summary>
		/// Light uses opaque black and the other themes white, at a thickness of 2 in every theme.
		/// </summary>
		private static readonly string[] _connectorStroke = new string[] { "#FF000000", WHITE, WHITE, WHITE, WHITE, WHITE };
		private static readonly double[] _connectorStrokeThickness = Enumerable.Repeat(2d, _colors.Count).ToArray();

		public static string ConnectorStroke => _connectorStroke[(int)GetCurrentTheme()];
		public static double ConnectorStrokeThickness => _connectorStrokeThickness[(int)GetCurrentTheme()];
	}
	#endregion

	#region TileView
	/// <summary>
	/// Helper methods to set TileView themed styles.
	/// </summary>
	internal static class TileView
	{
		/// <summary>
		/// Tiles use Background2 inside a transparent view, with transparent text-block
		/// backgrounds.
		/// </summary>
		private static readonly string[] _backgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));
		private static readonly string[] _templateBackgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background2));
		private static readonly string[] _textBlockBackgroundColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Transparent));

		public static string BackgroundColor => _backgroundColor[(int)GetCurrentTheme()];
		public static string TemplateBackgroundColor => _templateBackgroundColor[(int)GetCurrentTheme()];
		public static string TextBlockBackgroundColor => _textBlockBackgroundColor[(int)GetCurrentTheme()];
	}
	#endregion

	#region QrCode
	/// <summary>
	/// Helper methods to set QrCode themed styles.
	/// </summary>
	internal static class QrCode
	{
		/// <summary>
		/// QR codes are drawn in the theme's Primary.
		/// </summary>
		private static readonly string[] _color = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Primary));

		public static string Color => _color[(int)GetCurrentTheme()];
	}
	#endregion

	#region Scheduler
	/// <summary>
	/// Helper methods to set Scheduler themed styles.
	/// </summary>
	internal static class Scheduler
	{
		/// <summary>
		/// Appointments and today's highlight use Signal3. Lines, header and time column use
		/// Background2, and cells use Background3.
		/// </summary>
		private static readonly string[] _appointmentBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Signal3));
		private static readonly string[] _lineColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background2));
		private static readonly string[] _cellBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background3));
		private static readonly string[] _headerBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background2));
		private static readonly string[] _timeColumnBackground = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Background2));
		private static readonly string[] _todayHighlightColor = ThemeStyle.GetColorArray(_colors.Values, nameof(ThemeStyle.Signal3));

		public static string AppointmentBackground => _appointmentBackground[(int)GetCurrentTheme()];
		public static string LineColor => _lineColor[(int)GetCurrentTheme()];
		public static string CellBackground => _cellBackground[(int)GetCurrentTheme()];
		public static string HeaderBackground => _headerBackground[(int)GetCurrentTheme()];
		public static string TimeColumnBackground => _timeColumnBackground[(int)GetCurrentTheme()];
		public static string TodayHighlightColor => _todayHighlightColor[(int)GetCurrentTheme()];
	}
	#endregion

	#region ChartColors
	/// <summary>
	/// Helper methods to get chart themed color schemes.
	/// </summary>
	internal static class ChartColors
	{
		public static string Colors
		{
			get
			{
				// Prefers the manifest theme's own values, which may be user edits or the defaults
				// copied by SetManifest. It falls back to the built-in palette only when no
				// manifest theme exists.
				if (_manifest?.Theme != null)
				{
					return $"{_manifest.Theme.Primary}|{_manifest.Theme.Highlight1}|{_manifest.Theme.Highlight2}|{_manifest.Theme.Highlight3}|{_manifest.Theme.Signal1}|{_manifest.Theme.Signal2}|{_manifest.Theme.Signal3}|";
				}
				ThemeStyle currentStyle = GetCurrentThemeStyle();
				// Seven colors joined with "|" and ending with a trailing "|". Example with no
				// manifest and default Petrol:
				// "#FFC6FF00|#FFFFC400|#FF00FFFF|#FFE254FF|#FFFF6E40|#FFFFEA00|#FF64FFDA|".
				return $"{currentStyle.Primary}|{currentStyle.Highlight1}|{currentStyle.Highlight2}|{currentStyle.Highlight3}|{currentStyle.Signal1}|{currentStyle.Signal2}|{currentStyle.Signal3}|";
			}
		}

		public static string[] ColorsList
		{
			get
			{
				// Same seven colors and the same manifest-first choice as Colors, returned as a
				// new array on each read, without separators.
				if (_manifest?.Theme != null)
				{
					return new string[]
					{
						_manifest.Theme.Primary,
						_manifest.Theme.Highlight1,
						_manifest.Theme.Highlight2,
						_manifest.Theme.Highlight3,
						_manifest.Theme.Signal1,
						_manifest.Theme.Signal2,
						_manifest.Theme.Signal3
					};
				}
				ThemeStyle currentStyle = GetCurrentThemeStyle();
				return new string[]
					{
						currentStyle.Primary,
						currentStyle.Highlight1,
						currentStyle.Highlight2,
						currentStyle.Highlight3,
						currentStyle.Signal1,
						currentStyle.Signal2,
						currentStyle.Signal3
					};
			}
		}
	}
	#endregion

	/// <summary>
	/// The numeric values double as array indexes in every nested class, so they must stay
	/// contiguous from 0 and in the same order as the _colors entries and the hand-written arrays.
	/// GetThemeFromName matches these member names exactly.
	/// </summary>
	public enum Theme
	{
		Light = 0,
		Dark = 1,
		Indigo = 2,
		Petrol = 3,
		Aurora = 4,
		Retro = 5
	}
}
