/*
 * Reads and writes byte arrays as JSON arrays of numbers instead of Json.NET's default Base64
 * string, and reads a JSON null as a null array.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Common.Utility.JsonConverters
{
	public class PlainByteArrayJsonConverter : JsonConverter<byte[]>
	{
		public override byte[] ReadJson(JsonReader reader, Type objectType, byte[] existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			JArray jarr = JArray.Load(reader);

			byte[] arr = new byte[jarr.Children().Count()];
			int i = 0;

			foreach (JToken token in jarr.Children())
			{
				// A token that is not a number from 0 to 255 makes this conversion throw.
				arr[i++] = token.Value<byte>();
			}

			return arr;
		}

		public override void WriteJson(JsonWriter writer, byte[] value, JsonSerializer serializer)
		{
			// Each byte is widened to int so Json.NET writes plain numbers; for example, bytes 1
			// and 255 become [1,255].
			JToken.FromObject(value.Select(b => (int)b).ToArray()).WriteTo(writer);
		}
	}
}
