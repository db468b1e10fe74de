/*
 * Wraps Json.NET with shared settings that drop null properties, and adds a regex-based whitespace
 * remover.
 */
using Newtonsoft.Json;

using System;
using System.Text.RegularExpressions;

namespace Obdenix.HUB.Common
{
    public static class JsonHelper
    {
        public static object DeserializeModel(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json ?? string.Empty, type, CreateSettings());
        }

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, CreateSettings());
        }

        /// <summary>
        /// Null properties are left out when serializing; format chooses indented output over a
        /// single line.
        /// </summary>
        public static JsonSerializerSettings CreateSettings(bool format = false, bool minify = false)
        {
            return new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = format ? Formatting.Indented : Formatting.None
            };
        }

        public static string Minify(string json)
        {
            // Quoted strings, escaped quotes included, match the first branch and are written
            // back, while whitespace outside them matches the second and is removed: { "a b": 1 }
            // becomes {"a b":1}.
            return Regex.Replace(json ?? string.Empty, @"(""(?:[^""\\]|\\.)*"")|\s+", "$1");
        }
    }
}
