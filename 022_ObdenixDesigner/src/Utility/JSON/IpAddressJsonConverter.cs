/*
 * Writes an IPAddress as the string returned by ToString and reads it back with IPAddress.Parse; a
 * JSON null reads as null.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace Obdenix.Designer.Utility.JSON;

public class IpAddressJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(IPAddress);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (writer == null)
            throw new ArgumentNullException(nameof(writer), "Cannot write JSON to a writer which does not exist.");

        // The text form is what IPAddress.Parse accepts, so IPv4 and IPv6 values both round-trip.
        writer.WriteValue(value.ToString());
    }
        
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Expects a string token or null; a malformed value makes the parse throw.
        if (reader.TokenType == JsonToken.Null)
            return null;
        // A token that is not a string, such as a number, makes the cast throw
        // InvalidCastException before Parse runs.
        return IPAddress.Parse((string)reader.Value);
    }
}
