/*
 * Lists and replaces colors inside a serialized timeline grid mapping. GetColors parses the JSON
 * string as a collection of TimelineGridValueToColorMapping and returns each mapping's Color as
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Utility.ProjectColorsConverters;

public class TimelineGridColorMappingConvertor : IProjectColorPropertyConvertor
{
    public List<string> GetColors(object value)
    {
        // Null, empty or whitespace input returns null instead of an empty list. A value that is
        // not a string makes the cast throw.
        if (value == null || ((string)value).IsNullOrWhiteSpace()) return null;
        return JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<TimelineGridValueToColorMapping>>((string)value).Select(a => a.Color.ToString()).ToList();
    }
    
    public string SetColors(string oldRawColor, string oldVolor, string newColor)
    {
        // Every occurrence of the old color text in the raw JSON is replaced, not only those
        // inside Color fields.
        return oldRawColor.Replace(oldVolor, newColor);
    }
}
