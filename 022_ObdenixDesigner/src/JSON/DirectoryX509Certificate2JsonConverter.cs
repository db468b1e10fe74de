/*
 * Stores a certificate as a JSON object whose "RawData" holds the PFX export in Base64, with
 * "Encoding" set to "Base64". Reading accepts RawData either as a bytes token or as a string. A
 * string is Base64-decoded only when Encoding says "Base64"; otherwise its UTF-8 bytes are used as
 * they are. Missing or empty data reads as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Core.X509Certificates;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Obdenix.Designer.JSON;

/// <summary>
/// This <see cref="JsonConverter"/> converts a <see cref="DirectoryX509Certificate2"/> instance to and from JSON.
/// </summary>
internal class DirectoryX509Certificate2JsonConverter : JsonConverter<DirectoryX509Certificate2>
{
    public override DirectoryX509Certificate2 ReadJson(JsonReader reader, Type objectType, DirectoryX509Certificate2 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Only the exact DirectoryX509Certificate2 type or its X509Certificate2 base is accepted;
        // other types, subclasses included, are rejected.
        if (!objectType.Equals(typeof(DirectoryX509Certificate2)) && !objectType.Equals(typeof(X509Certificate2)))
        {
            throw new NotSupportedException($"The {nameof(DirectoryX509Certificate2)} json converter does not support objects of type {objectType}.");
        }

        var jToken = JToken.Load(reader);
        var bytes = Array.Empty<byte>();

        if (jToken is JObject jObject && jObject.TryGetValue(nameof(DirectoryX509Certificate2.RawData), out var rawDataToken))
        {
            if (rawDataToken.Type == JTokenType.Bytes)
            {
                bytes = rawDataToken.Value<byte[]>();
            }
            else if (rawDataToken.Type == JTokenType.String)
            {
                var encoding = string.Empty;

                if (jObject.TryGetValue("Encoding", out var encodingToken))
                {
                    encoding = encodingToken.Value<string>();
                }

                var base64String = rawDataToken.Value<string>();
                // Without an "Encoding" property the string is not decoded, so a four-character
                // RawData string becomes four raw bytes.
                bytes = encoding == "Base64" ? Convert.FromBase64String(base64String) : Encoding.UTF8.GetBytes(base64String);
            }
        }

        // Reached with no bytes when the token is not an object, RawData is missing or of another
        // token type, or the data is empty.
        if (bytes.Length == 0)
        {
            return null;
        }

        return new DirectoryX509Certificate2(bytes);
    }

    public override void WriteJson(JsonWriter writer, DirectoryX509Certificate2 value, JsonSerializer serializer)
    {
        // The "Base64" tag is always written, so ReadJson takes the decoding branch for anything
        // this method produced.
        JObject.FromObject(new { RawData = Convert.ToBase64String(value.Export(X509ContentType.Pfx)), Encoding = "Base64" }).WriteTo(writer);
    }
}
