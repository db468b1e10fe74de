/*
 * Collects colors from conditional-formatting JSON. The text is parsed into a model, and each
 * ThenBlockItems value of every rule is scanned for '#' followed by eight hex digits. Recoloring
 * replaces text in the raw string.
 */
using Obdenix.Common;
using Obdenix.Designer.Controls;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Utility.ProjectColorsConverters
{
    public class ConditionalFormattingColorsConvertor : IProjectColorPropertyConvertor
    {
        public List<string> GetColors(object value)
        {
            if (value == null || ((string)value).IsNullOrWhiteSpace()) return null;
            var model = ConditionalFormattingConverter.FromJsonRepresentation(value.ToString());

            string hexColorPattern = @"#([A-Fa-f0-9]{8})"; // Regex to find any color in hex argb format in a string 
            // The set drops repeats, so a color used by three rules is listed once.
            var foundHexColors = new HashSet<string>(); // Set of found items in string
            foreach (var rule in model.Rules)
            {
                foreach (var item in rule.ThenBlockItems)
                {
                    foreach (Match match in Regex.Matches(item.Value, hexColorPattern))
                    {
                        foundHexColors.Add(match.Value);
                    }
                }
            }

            return new List<string>(foundHexColors);
        }

        public string SetColors(string oldRawColor, string oldVolor, string newColor)
        {
            // Replaces every occurrence in the raw JSON, including the same text outside
            // ThenBlockItems.
            return oldRawColor.Replace(oldVolor, newColor);
        }
    }
}
