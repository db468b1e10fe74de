/*
 * Named string values with case-insensitive lookup; the string indexer returns the value of the
 * first match, or null if there is none.
 */
using System.Collections;
using System.Linq;

namespace Obdenix.ExtensionKit
{
    public class KeyValueItemCollection : ItemCollection<KeyValueItem>, IEnumerable
    {
        public string this[string name] => GetByStringSelector(name, i => i.Name)?.Value;

        /// <summary>
        /// A snapshot of the names in order, duplicates included.
        /// </summary>
        public string[] AllNames => Items.Select(i => i.Name).ToArray();

        public void Add(string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                Add(new KeyValueItem() { Name = name, Value = value });
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => base.GetEnumerator();
    }
}
