/*
 * Encrypts string values with CryptoBase.EncryptText on write and decrypts them with
 * CryptoHelper.TryDecryptText on read. When decryption fails, the raw token value is returned
 * unchanged, so a value that is not encrypted text still loads as it is.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Helpers;
using System;

namespace Obdenix.Designer.Json;

public class PasswordJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(string);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => CryptoHelper.TryDecryptText(reader.Value as string, out var value) ? value : reader.Value;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(CryptoBase.EncryptText(value as string));
}
