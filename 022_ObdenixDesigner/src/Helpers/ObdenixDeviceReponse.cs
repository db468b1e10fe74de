/*
 * Data shapes that Newtonsoft.Json fills from device JSON: a response with identity, group,
 * credential and hub-trust fields plus a nested token pair with expiry times, and a separate
 * per-flow status record. Only IPAddress goes through the custom converter, which turns any
 * non-string token into null instead of failing the read.
 */
using Newtonsoft.Json;
using System;

namespace Obdenix.Designer.Helpers
{
    internal class StringOnlyJsonConverter : JsonConverter<string>
    {
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Skip consumes the whole current value, including a nested object or array, so the
            // reader ends on the right token for the next property.
            if (reader.TokenType != JsonToken.String) { reader.Skip(); return null; }
            return reader.Value as string;
        }
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }

    public class ObdenixDeviceResponse
    {
        public String Name { get; set; }
        public String Username { get; set; }

        [JsonConverter(typeof(StringOnlyJsonConverter))]
        public String IPAddress { get; set; }
        public String RuntimeVersion { get; set; }
        public String Password { get; set; }
        public String BoxID { get; set; }
        public String CloudId { get; set; }
        public String BoxDbId { get; set; }
        public String BoxGroup { get; set; }
        public Boolean IsHubAuthTrusted { get; set; }
        public BoxToken BoxToken { get; set; }
    }

    public class BoxToken
    {
        public string AccessToken { get; set; }
        public DateTime ValidUntil { get; set; }
        public string RefreshToken { get; set; }
        public DateTime RefreshTokenValidUntil { get; set; }
    }
    public class ObdenixHUBFlowStatus
    {
        public string FlowID { get; set; }
        public bool FlowAdded { get; set; }
        public bool FlowRunning { get; set; }
        public bool CanManage { get; set; }
    }
}
