using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>A named placeholder of a text and the value that replaces it.</summary>
    public class Placeholder
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class PlaceholderCollection : List<Placeholder>
    {
    }

    /// <summary>
    /// Texts with placeholders written as #[name]#, for example "Hello #[user]#".
    /// </summary>
    public static class PlaceholderText
    {
        private static readonly Regex _placeholderRegex = new Regex(@"#\[(?<name>[^\[\]#]+)\]#", RegexOptions.Compiled);

        /// <summary>
        /// The placeholders of the text in order of first appearance, each name once (compared
        /// without regard to case when <paramref name="ignoreCase"/> is set).
        /// </summary>
        public static PlaceholderCollection Parse(string text, bool ignoreCase)
        {
            var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            var result = new PlaceholderCollection();
            foreach (Match match in _placeholderRegex.Matches(text ?? string.Empty))
            {
                var name = match.Groups["name"].Value;
                if (!result.Any(p => comparer.Equals(p.Name, name)))
                {
                    result.Add(new Placeholder { Name = name });
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces each placeholder of the text by the value of the placeholder with its name;
        /// placeholders with no match or no value are left as they are.
        /// </summary>
        public static string Replace(string text, IEnumerable<Placeholder> placeholders, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var list = placeholders?.ToList() ?? new List<Placeholder>();
            return _placeholderRegex.Replace(text ?? string.Empty, match =>
            {
                var placeholder = list.FirstOrDefault(p => string.Equals(p.Name, match.Groups["name"].Value, comparison));
                return placeholder?.Value ?? match.Value;
            });
        }

        public static string ToJsonRepresentation(IEnumerable<Placeholder> placeholders) => JsonConvert.SerializeObject(placeholders);

        public static PlaceholderCollection FromJsonRepresentation(string json) =>
            JsonConvert.DeserializeObject<PlaceholderCollection>(json) ?? new PlaceholderCollection();
    }
}
