/*
 * Writes an HttpMethod as its method string, such as "POST", and reads it back from a string
 * token. Any token that is not a string, null included, reads as GET.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace Obdenix.Designer.Json;

internal class HttpMethodJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(HttpMethod);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => new HttpMethod(reader.Value as string ?? "GET");

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((HttpMethod)value).Method);
}
