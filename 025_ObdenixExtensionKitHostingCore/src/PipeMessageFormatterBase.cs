/*
 * Extends the formatter base for message types with an overload that reads into an existing
 * message, plus a helper that runs a base type's overload on the same message.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;
using MessagePack.Formatters;

internal abstract class PipeMessageFormatterBase<TMessage> : FormatterBase<TMessage> where TMessage : PipeMessage
{
    public abstract void Deserialize(ref MessagePackReader reader, TMessage value, MessagePackSerializerOptions options);

    protected static void DeserializeElement<TMessageBase>(ref MessagePackReader reader, TMessage value, MessagePackSerializerOptions options) where TMessageBase : PipeMessage
    {
        // The helper acts only when the resolver's formatter for TMessageBase derives from this
        // base; otherwise it does nothing.
        if (GetFormatter<TMessageBase>(options) is PipeMessageFormatterBase<TMessageBase> formatter)
            formatter.Deserialize(ref reader, value as TMessageBase, options);
    }
}
