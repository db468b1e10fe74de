/*
 * Deserializes JSON through Newtonsoft.Json with one shared settings shape, and pulls single
 * values out of JSON text by path. The overload without a settings argument and DeserializeModel
 * both take their settings from CreateSettings. Those settings omit null members when writing,
 * choose indentation and register WebAuthConverter. A null input string reaches the parser as an
 * empty string rather than as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.JSON;
using Obdenix.Common;
using System;
using System.Linq;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    internal static class JsonHelper
    {
        /// <summary>
        /// Token types accepted by GetStringValueForJsonPath; any other type, such as a JSON null
        /// or a comment, makes it return the error text.
        /// </summary>
        private static readonly JTokenType[] _validTokenTypes = {
            JTokenType.Array,
            JTokenType.Boolean,
            JTokenType.Bytes,
            JTokenType.Date,
            JTokenType.Float,
            JTokenType.Guid,
            JTokenType.Integer,
            JTokenType.Object,
            JTokenType.String,
            JTokenType.TimeSpan,
            JTokenType.Uri
        };

        public static ConnectionCollection DeserializeConnections(string json)
        {
            return DeserializeObject<ConnectionCollection>(json);
        }

        public static T DeserializeObject<T>(string json)
        {
            return DeserializeObject<T>(json ?? string.Empty, CreateSettings(false, false));
        }

        public static T DeserializeObject<T>(string json, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject<T>(json ?? string.Empty, settings.GetOrThrowIfNull(nameof(settings)));
        }

        public static object DeserializeModel(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json ?? string.Empty, type, CreateSettings(false, false));
        }

        /// <summary>
        /// Passing format as true gives indented output; otherwise output is written on one line.
        /// </summary>
        public static JsonSerializerSettings CreateSettings(bool format = false, bool minify = false)
        {
            return new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = (format ? Formatting.Indented : Formatting.None),
                Converters = { new WebAuthConverter() }
            };
        }

        /// <summary>
        /// Returns errorText, or "#ERROR#" when errorText is null, in these cases: json or path is
        /// blank, no token matches, the token type is not listed, or parsing throws a
        /// JsonException.
        /// </summary>
        public static string GetStringValueForJsonPath(string json, string path, string errorText = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(json) && !string.IsNullOrWhiteSpace(path))
                {
                    // JObject.Parse needs an object at the top level; a top-level array throws a
                    // JsonReaderException, which the catch below absorbs.
                    JObject objectJson = JObject.Parse(json);
                    JToken token = objectJson.SelectToken(path);

                    if (token is not null && _validTokenTypes.Contains(token.Type))
                        return token is JContainer ? token.ToString() : token.Value<string>();
                }
            }
            catch (JsonException)
            {
            }

            return errorText ?? "#ERROR#";
        }
    }
}
