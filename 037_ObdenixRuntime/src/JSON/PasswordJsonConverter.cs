/*
 * Encrypts string values on write. On read it returns the decrypted text when decryption succeeds,
 * otherwise the raw token value unchanged.
 */
using System;
using Newtonsoft.Json;
using Obdenix.Common;

namespace Obdenix.Runtime.Json
{
    public class PasswordJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(string);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => CryptoHelper.TryDecryptText((reader.Value as string), out var decrypted) ? decrypted : reader.Value;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(CryptoBase.EncryptText(value as string));
    }
}
