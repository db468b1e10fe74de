/*
 * Passes serialization and deserialization of the base message type to a union formatter context
 * that each instance holds.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;

internal class PipeMessageFormatter : PipeMessageFormatterBase<PipeMessage>
{
    private readonly PipeMessageUnionFormatterContext _context = new();

    public override void Serialize(ref MessagePackWriter writer, PipeMessage value, MessagePackSerializerOptions options)
    {
        _context.Serialize(ref writer, value, options);
    }

    public override PipeMessage Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        return _context.Deserialize(ref reader, options);
    }

    public override void Deserialize(ref MessagePackReader reader, PipeMessage value, MessagePackSerializerOptions options)
    {
        // This formatter works only on whole messages, so the overload that reads into an existing
        // instance throws.
        throw new NotSupportedException();
    }
}
