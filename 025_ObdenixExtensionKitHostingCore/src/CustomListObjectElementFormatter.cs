/*
 * Reads and writes a row element as a MessagePack map of string keys to object values through the
 * library's dictionary formatter base. Create ignores the announced count, and Add inserts each
 * pair as it is read.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;
using MessagePack.Formatters;

internal class CustomListObjectElementFormatter : DictionaryFormatterBase<string, object, CustomListObjectElement>
{
    protected override CustomListObjectElement Create(int count, MessagePackSerializerOptions options)
    {
        return new();
    }

    protected override void Add(CustomListObjectElement collection, int index, string key, object value, MessagePackSerializerOptions options)
    {
        collection.Add(key, value);
    }
}
