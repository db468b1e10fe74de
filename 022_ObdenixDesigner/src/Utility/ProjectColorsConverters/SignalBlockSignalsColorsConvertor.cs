/*
 * Lists signal colors by parsing the stored text with ObdenixSignalCollection.Parse and taking
 * each signal's Color as a string. Recoloring is a text replacement on the raw value.
 */
using System.Collections.Generic;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Linq;

namespace Obdenix.Designer.Utility.ProjectColorsConverters
{
    public class SignalBlockSignalsColorsConvertor : IProjectColorPropertyConvertor
    {
        public List<string> GetColors(object value)
        {
            if (value == null || ((string)value).IsNullOrWhiteSpace()) return null;
            // Returns one entry per parsed signal, in parse order, with duplicates kept.
            return ObdenixSignalCollection.Parse(((string)value)).Select(a => a.Color.ToString()).ToList();
        }

        public string SetColors(string oldRawColor, string oldVolor, string newColor)
        {
            return oldRawColor.Replace(oldVolor, newColor);
        }
    }
}
