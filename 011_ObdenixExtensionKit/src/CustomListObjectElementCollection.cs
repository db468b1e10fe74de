/*
 * Collection of object elements that also implements non-generic IEnumerable.
 */
using System.Collections;
using System.Collections.Generic;

namespace Obdenix.ExtensionKit;

public class CustomListObjectElementCollection : ItemCollection<CustomListObjectElement>, IEnumerable
{
    /// <summary>
    /// Wraps one name/value pair as a new single-entry element and adds it.
    /// </summary>
    public void Add(string name, object value) => Add(new CustomListObjectElement { { name, value } });

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
