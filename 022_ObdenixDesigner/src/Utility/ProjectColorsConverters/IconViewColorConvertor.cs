/*
 * Pulls Fill colors out of icon markup text and recolors them by text replacement.
 */
using System.Collections.Generic;
using Obdenix.Common;

namespace Obdenix.Designer.Utility.ProjectColorsConverters
{
    public class IconViewColorConvertor : IProjectColorPropertyConvertor
    {
        public List<string> GetColors(object value)
        {
            if (value == null || ((string)value).IsNullOrWhiteSpace()) return null;
            // Splitting on "Fill=" puts each attribute value at the start of a piece, so
            // "Fill=\"#FF00FF00\" x" yields the piece "\"#FF00FF00\" x".
            var colorsArray = ((string)value).Split("Fill=");
            var colors = new List<string>();
            foreach (string item in colorsArray)
            {
                // Only quoted values beginning with '#' count. The text between the first pair of
                // quotes is taken, so the piece above yields #FF00FF00.
                if (item.StartsWith("\"#"))
                {
                    var colorsWrappedWithDoubleQuotes = item.Split('"');
                    if (colorsWrappedWithDoubleQuotes.Length > 1)
                    {
                        colors.Add(colorsWrappedWithDoubleQuotes[1]);
                    }
                }
            }
            return colors;
        }

        public string SetColors(string oldRawColor, string oldVolor, string newColor)
        {
            return oldRawColor.Replace(oldVolor, newColor);
        }
    }
}
