/*
 * Newtonsoft.Json converter that reads an Exception from any JSON token and never writes one,
 * because WriteJson always throws NotSupportedException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Obdenix.HUB.Common.JsonConverters
{
    public class CustomExceptionJsonConverter : JsonConverter<Exception>
    {
        public override Exception ReadJson(JsonReader reader, Type objectType, Exception existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jsonObject = JToken.Load(reader);
            try
            {
                // A fresh default serializer keeps this converter from being applied to the same
                // token again. If that read throws, the token's raw JSON text becomes the
                // exception message.
                return jsonObject.ToObject<Exception>(new JsonSerializer());
            }
            catch
            {
                return new Exception(jsonObject.ToString());
            }
        }

        public override void WriteJson(JsonWriter writer, Exception value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
