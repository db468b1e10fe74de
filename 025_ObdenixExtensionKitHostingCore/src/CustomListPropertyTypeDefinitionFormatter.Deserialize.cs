namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;

internal partial class CustomListPropertyTypeDefinitionFormatter<T>
{
    /// <summary>
    /// Reads the [kind, body] pair that Serialize writes.
    /// </summary>
    public override T Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        if (reader.TryReadNil())
            return null;

        var count = reader.ReadArrayHeader();
        if (count != 2)
            throw new MessagePackSerializationException($"Invalid array length: {count} for {typeof(T).Name}.");

        CustomListPropertyTypeDefinition value = reader.ReadInt32() switch
        {
            1 => DeserializeStringTypeDefinition(ref reader, options),
            2 => DeserializeNumberTypeDefinition(ref reader, options),
            3 => DeserializeBooleanTypeDefinition(ref reader, options),
            var kind => throw new MessagePackSerializationException("Unsupported type kind: " + kind + ". Only String, Number and Boolean are supported."),
        };

        return value as T ?? throw new MessagePackSerializationException($"Type {value.GetType().Name} is not a {typeof(T).Name}.");
    }
}
