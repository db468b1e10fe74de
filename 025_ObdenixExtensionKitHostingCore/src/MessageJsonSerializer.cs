/*
 * Turns pipe messages into UTF-8 JSON bytes and back with System.Text.Json. When reading, the "$t"
 * discriminator declared on PipeMessage picks the concrete message class.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable CA1416

namespace Obdenix.ExtensionKit.Hosting.Core
{
    public class MessageJsonSerializer : MessageSerializer
    {
        public override byte[] Serialize(PipeMessage message)
        {
            string json = SerializeToJson(message);

            return Encoding.UTF8.GetBytes(json);
        }

        public override PipeMessage Deserialize(byte[] data)
        {
            // Trailing NUL characters are cut off first, so any zero padding after the JSON in the
            // byte buffer never reaches the parser.
            var json = Encoding.UTF8.GetString(data).TrimEnd('\0');

            return DeserializeFromJson(json);
        }

        public virtual string SerializeToJson(object obj)
        {
            return System.Text.Json.JsonSerializer.Serialize(obj, CreateSerializerOptions());
        }

        public virtual string SerializeToJson(PipeMessage message)
        {
            // The cast selects the object overload; without it, this call would bind to itself and
            // recurse forever.
            return SerializeToJson((object)message);
        }

        public virtual PipeMessage DeserializeFromJson(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<PipeMessage>(json, CreateSerializerOptions());
        }

        public virtual T DeserializeFromJson<T>(string json)
        {
            return System.Text.Json.JsonSerializer.Deserialize<T>(json);
        }

        protected virtual JsonSerializerOptions CreateSerializerOptions()
        {
            // Each call builds a fresh options object. Unknown JSON members are skipped and null
            // properties are not written, so a CommandMessage with null Data has no "d" member.
            return new JsonSerializerOptions()
            {
                UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            };
        }
    }
}
