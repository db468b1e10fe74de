/*
 * Adds to the shared formatter base an abstract Deserialize overload that receives an existing
 * definition instance along with the reader.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;
using MessagePack.Formatters;

internal abstract class CustomListPropertyTypeDefinitionFormatterBase<TDefinition> : FormatterBase<TDefinition> where TDefinition : CustomListPropertyTypeDefinition
{
    public abstract void Deserialize(ref MessagePackReader reader, TDefinition value, MessagePackSerializerOptions options);
}
