/*
 * Reads chart series colors stored as one '|'-separated string and recolors them by plain text
 * replacement.
 */
using System.Collections.Generic;
using System.Linq;

using Obdenix.Common;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer.Utility.ProjectColorsConverters
{
    public class ChartSeriesCustomColorsConvertor : IProjectColorPropertyConvertor
    {
        public List<string> GetColors(object value)
        {
            if (value == null || ((string)value).IsNullOrWhiteSpace()) return null;

            // "#FF112233|#FF445566" gives two entries, and empty pieces such as the middle one in
            // "a||b" are kept.
            return ((string)value).Split('|').ToList();
        }

        public string SetColors(string oldRawColor, string oldVolor, string newColor)
        {
            return oldRawColor.Replace(oldVolor, newColor);
        }
    }
}
