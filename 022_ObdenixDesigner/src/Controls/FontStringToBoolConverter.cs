/*
 * Links a font property held as a string to a checkbox-style bool for one style, named by the
 * parameter (Bold, Light, Italic or Underline). Convert tests whether the value equals that style.
 * ConvertBack turns the bool back into the style name or its neutral value. As a markup extension,
 * the converter can also be written inline in XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
    public class FontStringToBoolConverter : MarkupExtension, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            else
            {
                // The parameter picks the style, and the match is an exact, case-sensitive string
                // comparison. For example, value "Bold" with parameter "Italic" gives false. An
                // unrecognized parameter also gives false.
                switch (parameter.ToString())
                {
                    case "Bold":
                        return value.ToString() == "Bold";

                    case "Light":
                        return value.ToString() == "Light";

                    case "Italic":
                        return value.ToString() == "Italic";

                    case "Underline":
                        return value.ToString() == "Underline";
                }

                return false;
            }
        }

        public static FontStringToBoolConverter Instance = new();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or parameter returns the bool false here rather than a style string.
            if (value == null || parameter == null)
            {
                return false;
            }
            else
            {
                switch (parameter.ToString())
                {
                    case "Bold":
                        // Checked gives the style name back, and unchecked gives "Normal".
                        return ((bool)value == true) ? "Bold" : "Normal";

                    case "Light":
                        return ((bool)value == true) ? "Light" : "Normal";

                    case "Italic":
                        return ((bool)value == true) ? "Italic" : "Normal";

                    case "Underline":
                        // Underline is a text decoration rather than a weight or style, so its
                        // unchecked value is "None" instead of "Normal".
                        return ((bool)value == true) ? "Underline" : "None";
                }

                // An unrecognized parameter writes back "Normal".
                return "Normal";
            }
        }

        #endregion

        /// <summary>
        /// Returns the instance XAML created for this use, not the shared static Instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Markup Extension
            return this;
        }
    }
}
