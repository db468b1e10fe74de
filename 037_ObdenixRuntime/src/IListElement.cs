/*
 * Exposes a list element's column definitions together with its item collection.
 */
namespace Obdenix.Runtime
{
    public interface IListElement
    {
        ListElementColumnCollection Columns { get; }

        ObjectElementCollection Items { get; }
    }
}
