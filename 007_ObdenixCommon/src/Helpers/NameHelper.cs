using System;
using System.Globalization;
using System.Linq;
using System.Net.Mime;
using System.Text.RegularExpressions;

namespace Obdenix.Common.Helpers
{
    public static class NameHelper
    {
        /// <summary>
        /// Returns the name unchanged when it is null or not in the list. For example, "Box3" with
        /// {"Box3","Box4"} starts at 3 with base "Box", skips Box3 and Box4, and returns "Box5".
        /// </summary>
        public static string CreateUniqueName(string name, string[] names, int addNumber = 0)
        {
            if ((name == null) || !names.Contains(name, StringComparer.InvariantCulture)) 
                return name;
            var regEx = new Regex(@"\d+$"); 
            var match = regEx.Match(name);
            if (match.Groups.Count != 1) 
                return null; 

            // A name without trailing digits gives an empty match, so parsing fails and counting
            // starts at 1 + addNumber; "Label" with {"Label","Label1"} returns "Label2". When
            // digits exist, addNumber has no effect.
            if (!int.TryParse(match.Groups[0].Value, out var value)) 
                value = 1 + addNumber; 
            
            string baseName = name.Substring(0, name.Length - match.Groups[0].Value.Length); 

            while (names.Contains(baseName + value.ToString(), StringComparer.InvariantCulture)) value++;
            return baseName + value;
        }
        
        public static bool IsValidIdentifierName(string identifierName)
        {
            if (string.IsNullOrEmpty(identifierName))
                return false;
            //The normalization test must be done before the At ('@') removal and the unicode escape character removal
            if (!identifierName.IsNormalized())
                return false;
            //removes Unicode of valid keywords, such as @if
            Func<Match, string> converUtf16String = match => new string((char)int.Parse(match.Groups[1].Value, NumberStyles.HexNumber), 1);
            const string UnicodeReservedWordPattern = @"\\[Uu]([\dA-Fa-f]{4})";
            identifierName = Regex.Replace(identifierName, UnicodeReservedWordPattern, new MatchEvaluator(converUtf16String), RegexOptions.CultureInvariant);

            // Optional '@', then a letter, letter number or '_', then letters, marks, digits,
            // connectors or format characters; "@class" and "_x1" pass, while "1abc" and "a-b"
            // fail.
            const string ValidCSharpIndentifierNamePattern = @"^@?[\p{L}\p{Nl}_][\p{Cf}\p{L}\p{Mc}\p{Mn}\p{Nd}\p{Nl}\p{Pc}]*$";
            return Regex.IsMatch(identifierName, ValidCSharpIndentifierNamePattern, RegexOptions.CultureInvariant);
        }
    }
}
