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
        /// without regard to case). A placeholder parsed from a text has no value defined yet:
        /// with <paramref name="insertUndefined"/> it is listed (Value null), without it is not.
        /// </summary>
        public static PlaceholderCollection Parse(string text, bool insertUndefined)
        {
            var result = new PlaceholderCollection();
            if (!insertUndefined)
            {
                return result;
            }
            foreach (Match match in _placeholderRegex.Matches(text ?? string.Empty))
            {
                var name = match.Groups["name"].Value;
                if (!result.Any(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, name)))
                {
                    result.Add(new Placeholder { Name = name });
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces each placeholder of the text by the value of the placeholder with its name
        /// (compared without regard to case). A placeholder with no match or no value is left as
        /// it is, or removed when <paramref name="omitUndefined"/> is set.
        /// </summary>
        public static string Replace(string text, IEnumerable<Placeholder> placeholders, bool omitUndefined)
        {
            var list = placeholders?.ToList() ?? new List<Placeholder>();
            return _placeholderRegex.Replace(text ?? string.Empty, match =>
            {
                var placeholder = list.FirstOrDefault(p => string.Equals(p.Name, match.Groups["name"].Value, StringComparison.OrdinalIgnoreCase));
                return placeholder?.Value ?? (omitUndefined ? string.Empty : match.Value);
            });
        }

        public static string ToJsonRepresentation(IEnumerable<Placeholder> placeholders) => JsonConvert.SerializeObject(placeholders);

        public static PlaceholderCollection FromJsonRepresentation(string json) =>
            JsonConvert.DeserializeObject<PlaceholderCollection>(json) ?? new PlaceholderCollection();
    }
}
