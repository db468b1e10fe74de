/*
 * Used for values declared as object: a JSON array is read as a string[], and any other token is
 * read as whatever JToken.ToObject<object> produces. Writing hands the value straight to the
 * serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Designer.Utility.JSON;

public class JArrayToStringArrayConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(object);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.StartArray)
        {
            var token = JArray.Load(reader);
            // Each element is converted to a string, so [1, "a"] becomes { "1", "a" }.
            return token.ToObject<string[]>();
        }

        return JToken.Load(reader).ToObject<object>();
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }
}
