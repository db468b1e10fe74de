using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.DataModels;
using System;

namespace Obdenix.Designer.JSON;

/// <summary>
/// Converts a custom resource (<see cref="ResourceInfo"/>) to or from a JSON string.
/// A resource that carries an ID is written as that ID only and read back as a dummy one (<see cref="DummyResourceInfo"/>).
/// </summary>
internal class SharedResourceInfoJsonConverter : JsonConverter<ResourceInfo>
{
    /// <summary>
    /// Shared resources are stored only as references, while embedded ones carry their full body.
    /// </summary>
    public override ResourceInfo ReadJson(JsonReader reader,
        Type objectType,
        ResourceInfo existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
    {
        var value = JToken.Load(reader);
        if (value is JObject jObject)
        {
            // Only objects without an ID are fully deserialized; the others become placeholders.
            if (string.IsNullOrEmpty(jObject.Value<string>("ID")))
            {
                var referenceType = Type.GetType(
                    $"{typeof(ResourceInfo).Namespace}.{value.Value<string>("ResourceTypeName")}");

                // Rejects a type outside the ResourceInfo hierarchy by returning null. An
                // unresolved type stays null and is passed to ToObject as is.
                if (referenceType != null && !typeof(ResourceInfo).IsAssignableFrom(referenceType))
                {
                    return null;
                }

                return value.ToObject(referenceType, serializer) as ResourceInfo;
            }

            return new DummyResourceInfo(jObject.Value<string>("ID"));
        }
        else if (value is JValue jValue && jValue.Type != JTokenType.Null)
        {
            // A bare string is taken to be the ID that the write path produces for shared
            // resources.
            return new DummyResourceInfo(jValue.Value<string>());
        }

        return null;
    }

    public override void WriteJson(JsonWriter writer, ResourceInfo value, JsonSerializer serializer)
    {
        // Must agree with the read side. An empty ID writes the whole object, and anything else
        // writes just the ID string.
        if (string.IsNullOrEmpty(value.ID))
        {
            JToken.FromObject(value, serializer).WriteTo(writer);
        }
        else
        {
            JToken.FromObject(value.ID, serializer).WriteTo(writer);
        }
    }
}
