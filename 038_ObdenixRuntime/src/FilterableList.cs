/*
 * Observable collection whose Filter lazily yields the items the selector accepts, or every item
 * when the selector is null.
 */
using System.Collections.ObjectModel;

namespace Obdenix.Runtime;

internal class FilterableList<T> : ObservableCollection<T>
{
    public IEnumerable<T> Filter(Func<T, bool>? selector)
    {
        foreach (var element in this)
        {
            if (selector?.Invoke(element) ?? true)
            {
                yield return element;
            }
        }
    }
}
