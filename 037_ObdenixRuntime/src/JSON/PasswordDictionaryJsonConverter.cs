/*
 * Serialises string-to-string dictionaries with every value encrypted through CryptoBase. On read
 * it decrypts each value that CryptoHelper accepts and keeps the others as they are, so both
 * encrypted and plain values load.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obdenix.Common;

namespace Obdenix.Runtime.Json
{
    public class PasswordDictionaryJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IDictionary<string, string>).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Keys read back are case-insensitive, so keys that differ only in case collapse into
            // one entry.
            var dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var keyValuePair in serializer.Deserialize<Dictionary<string, string>>(reader) ?? new Dictionary<string, string>())
            {
                if (CryptoHelper.TryDecryptText(keyValuePair.Value, out var decryptedValue))
                {
                    dictionary[keyValuePair.Key] = decryptedValue;
                }
                else
                {
                    // A value that does not decrypt, such as plain text, is kept exactly as
                    // stored.
                    dictionary[keyValuePair.Key] = keyValuePair.Value;
                }
            }
            return dictionary;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var dictionary = value as IDictionary<string, string>;
            if (dictionary == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            foreach (var keyValuePair in dictionary)
            {
                // Keys are written as they are; only the values go through EncryptText.
                writer.WritePropertyName(keyValuePair.Key);
                writer.WriteValue(CryptoBase.EncryptText(keyValuePair.Value));
            }
            writer.WriteEndObject();
        }
    }
}
