/*
 * A binding converter that maps stored values to display names through a key-to-name dictionary,
 * and back again. Convert looks up value.ToString() as a key; ConvertBack returns the first key
 * whose name equals the text. Null or unmatched input passes through unchanged in both directions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Obdenix.Designer.UserControls
{
    internal class FieldDisplayNameEnumValueConverter : IValueConverter
    {
        private readonly IDictionary<string, string> _values;

        public FieldDisplayNameEnumValueConverter(IDictionary<string, string> values)
        {
            _values = values.GetOrThrowIfNull(nameof(values));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && _values.TryGetValue(value.ToString(), out var result))
            {
                return result;
            }
            return value;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = value?.ToString();
            if (stringValue != null)
            {
                // The search is by value with an ordinal, case-sensitive comparison; if two keys
                // share a display name, the one the dictionary enumerates first wins.
                var resultKeys = _values
                    .Where(kvp => kvp.Value.Equals(stringValue))
                    .Select(kvp => kvp.Key)
                    .FirstOrDefault();
                if (resultKeys != null)
                {
                    return resultKeys;
                }
            }
            return value;
        }
    }
}
