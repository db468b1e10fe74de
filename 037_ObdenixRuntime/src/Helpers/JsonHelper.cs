using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Json;
using Obdenix.Runtime.JSON;

namespace Obdenix.Runtime.Helpers
{
    /// <summary>
    /// Provides methods for reading and writing JSON.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Only scalar tokens are returned as text; objects, arrays and JSON null give the error
        /// text instead.
        /// </summary>
        private static readonly JTokenType[] _validTokenTypes = new[]
        {
            JTokenType.String, JTokenType.Date, JTokenType.Float, JTokenType.Integer, JTokenType.Boolean
        };
        /// <summary>
        /// Deserializes the <see cref="ConnectionCollection"/> object.
        /// </summary>
        /// <param name="json">The string containing the JSON serialized <see cref="ConnectionCollection"/> object.</param>
        /// <returns>The <see cref="ConnectionCollection"/> object.</returns>
        public static ConnectionCollection DeserializeConnections(string json) => DeserializeObject<ConnectionCollection>(json);

        /// <summary>
        /// Deserializes an object of the specified type with the <see cref="CreateSettings"/> settings.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="json">The string containing a JSON model.</param>
        /// <returns>The deserialized object.</returns>
        public static T DeserializeObject<T>(string json) => DeserializeObject<T>(json ?? string.Empty, CreateSettings());

        /// <summary>
        /// Deserializes an object of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="json">The string containing a JSON model.</param>
        /// <param name="settings">The <see cref="JsonSerializerSettings"/>.</param>
        /// <returns>The deserialized object.</returns>
        /// <exception cref="ArgumentNullException">Provided argument is null.</exception>
        public static T DeserializeObject<T>(string json, JsonSerializerSettings settings)
            => JsonConvert.DeserializeObject<T>(json ?? string.Empty, settings.GetOrThrowIfNull(nameof(settings)));

        /// <summary>
        /// Deserializes an object of the specified type with the <see cref="CreateSettings"/> settings.
        /// </summary>
        /// <param name="json">The string containing a JSON model.</param>
        /// <param name="type">The type of the object to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        public static object DeserializeModel(string json, Type type) => JsonConvert.DeserializeObject(json ?? string.Empty, type, CreateSettings());

        /// <summary>
        /// Creates the <see cref="JsonSerializerSettings"/>.
        /// </summary>
        /// <param name="format">True for indented JSON string, false otherwise.</param>
        /// <param name="minify">True if underlying name resolver should not be injected, false otherwise.</param>
        public static JsonSerializerSettings CreateSettings(bool format = false, bool minify = false)
        {
            // Null properties are omitted when serializing and ignored when reading.
            var settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = format ? Formatting.Indented : Formatting.None,
            };
                
            settings.Converters.Add(new WebAuthConverter());

            // minify only skips the name resolver; indentation is controlled by format alone.
            if (!minify)
            {
                settings.ContractResolver = new UnderlyingNameContractResolver();
            }

            return settings;
        }

        /// <summary>
        /// Returns the token at path as a string, or errorText (default "#ERROR#") when json or
        /// path is blank, nothing matches, the token is not scalar, or parsing fails.
        /// </summary>
        public static string GetStringValueForJsonPath(string json, string path, string errorText = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(json) && !string.IsNullOrWhiteSpace(path))
                {
                    JToken token;
                    using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    {
                        token = JToken.Load(reader);
                        while (reader.Read())
                        {
                            // Content after the token other than a comment throws in the reader
                        }
                    }
                    var value = token.SelectToken(path);
                    if (value != null && _validTokenTypes.Contains(value.Type))
                    {
                        return value.Value<string>();
                    }
                }
            }
            catch (JsonException e)
            {
                // Only JsonException is caught and logged; other exceptions reach the caller.
                Log.Error(e);
            }
            return errorText ?? "#ERROR#";
        }
    }
}
