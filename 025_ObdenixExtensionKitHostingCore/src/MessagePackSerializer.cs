namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// The pipe's MessagePack encoding, through the formatters of <see cref="PipeMessageFormatterResolver" />.
/// </summary>
public class MessagePackSerializer : MessageSerializer
{
    public override byte[] Serialize(PipeMessage message)
    {
        return global::MessagePack.MessagePackSerializer.Serialize(message, PipeMessageFormatterResolver.Options);
    }

    public override PipeMessage Deserialize(byte[] data)
    {
        return global::MessagePack.MessagePackSerializer.Deserialize<PipeMessage>(data, PipeMessageFormatterResolver.Options);
    }
}
