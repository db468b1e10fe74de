/*
 * Reads and writes an item collection as a MessagePack array through the library's collection
 * formatter base. It creates an empty collection and appends items in read order, ignoring the
 * announced count.
 */
namespace Obdenix.ExtensionKit.Hosting.Core;

using MessagePack;
using MessagePack.Formatters;

internal class ItemCollectionFormatter<TItem, TCollection> : CollectionFormatterBase<TItem, TCollection> where TItem : class where TCollection : ItemCollection<TItem>, new()
{
    protected override TCollection Create(int count, MessagePackSerializerOptions options)
    {
        return [];
    }

    protected override void Add(TCollection collection, int index, TItem value, MessagePackSerializerOptions options)
    {
        collection.Add(value);
    }
}
