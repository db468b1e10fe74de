/*
 * Declares the serialize and deserialize pair that every custom formatter here implements, limited
 * to reference types. It also offers helpers that let a formatter hand nested values to whatever
 * formatter the options' resolver supplies for their type.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;

internal abstract class FormatterBase<T> : IMessagePackFormatter<T> where T : class
{
    public abstract void Serialize(ref MessagePackWriter writer, T value, MessagePackSerializerOptions options);

    public abstract T Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options);

    protected static void SerializeElement<TValue>(ref MessagePackWriter writer, TValue value, MessagePackSerializerOptions options) where TValue : class => GetFormatter<TValue>(options).Serialize(ref writer, value, options);
    protected static TValue DeserializeElement<TValue>(ref MessagePackReader reader, MessagePackSerializerOptions options) where TValue : class => GetFormatter<TValue>(options).Deserialize(ref reader, options);
    /// <summary>
    /// Throws when the resolver returns null, so SerializeElement and DeserializeElement never call
    /// through a null formatter.
    /// </summary>
    protected static IMessagePackFormatter<TValue> GetFormatter<TValue>(MessagePackSerializerOptions options) => options.Resolver.GetFormatter<TValue>() ?? throw new MessagePackSerializationException("No formatter found for type '" + typeof(TValue).Name + "'.");
}
