using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
namespace Obdenix.Controls;

/// <summary>
/// Names must match the resource keys: spaces are removed and a variant suffix is added, e.g. "Open
/// Sans" + "BoldItalic" gives "OpenSansBoldItalic".
/// </summary>
public class ObdenixCustomInternalFonts
{
    private static List<string> _localItems = new()
    {
        "Barlow",
        "Inter",
        "Lato",
        "Noto Sans",
        "Open Sans",
        "Poppins",
        "Roboto"
    };

    public static List<string> GetFonts()
    {
        return _localItems;
    }

    /// <summary>
    /// Case-sensitive match against the exact names above.
    /// </summary>
    public static bool IsFontALocalItem(string fontName)
    {
        return _localItems.Contains(fontName);
    }

    // Returns the variant string based on font style and weight
    private static string GetVariant(string fontStyle, string fontWeight)
    {
        // Normalize input parameters to lower case for consistent comparison
        fontStyle = fontStyle.ToLowerInvariant();
        // Any weight other than bold or light, such as "SemiBold", falls back to Regular or
        // Italic; null style or weight throws.
        fontWeight = fontWeight.ToLowerInvariant();

        return fontWeight switch
        {
            "bold" => fontStyle == "italic" ? "BoldItalic" : "Bold",
            "light" => fontStyle == "italic" ? "LightItalic" : "Light",
            _ => fontStyle == "italic" ? "Italic" : "Regular",
        };
    }

    // Retrieves the local font family with the proper variant for the given family name,
    // or falls back to a system-installed font
    public static FontFamily GetFontFamilyOrFallback(string familyName, string fontStyle = "Normal", string fontWeight = "Normal")
    {
        string variant = GetVariant(fontStyle, fontWeight);
        string sanitizedFamilyName = familyName.Replace(" ", "");
        var fontFamilyConverter = new FontFamilyConverter();

        // If Application.Current is null or the resource is not a FontFamily, this falls back to
        // the family name below.
        try
        {
            // The unsanitised name is checked here, so "OpenSans" is not treated as local.
            if (IsFontALocalItem(familyName))
            {
                var fontKey = sanitizedFamilyName + variant;
                // Attempt to retrieve the font from application resources
                var localFont = Application.Current.Resources[fontKey];
                if (localFont is not null)
                {
                    return (FontFamily)localFont;
                }
            }
        }
        catch (Exception)
        {
            // If retrieval fails, fall back to a converter-based font
            return (FontFamily)fontFamilyConverter.ConvertFromString(familyName);
        }

        // Fallback to system-installed fonts via the converter
        return (FontFamily)fontFamilyConverter.ConvertFromString(familyName);
    }
}
