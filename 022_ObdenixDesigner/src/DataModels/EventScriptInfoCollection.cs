/*
 * A collection of event scripts keyed by Name. The string indexer looks a script up by name.
 * AddOrUpdate replaces a case-insensitive name match in place or appends a new script, and cloning
 * copies each script into a new collection.
 */
using System;
using System.Linq;
using Obdenix.Designer.Extensions;

namespace Obdenix.Designer.DataModels
{
    public class EventScriptInfoCollection<T> : InfoObjectCollection<T> where T : EventScriptInfo
    {
        public new EventScriptInfo this[string name] => GetByStringSelector(name, e => e.Name);

        protected override object CloneOverride()
        {
            var clone = new EventScriptInfoCollection<T>();

            foreach (var script in this)
            {
                clone.Add(script.Clone() as T);
            }

            return clone;
        }

        /// <returns>Returns true if a new item was added, otherwise false</returns>
        public bool AddOrUpdate(T item)
        {
            item.ThrowIfNull(nameof(item));

            // Items whose name is null, empty or blank are neither added nor stored, and the
            // method returns false.
            if (!item.Name.IsNullOrWhiteSpace())
            {
                var scriptInfo = this.FirstOrDefault(e => e.Name.Equals(item.Name, StringComparison.OrdinalIgnoreCase));
                if (scriptInfo == null)
                {
                    this.Add(item);
                    return true;
                }

                // The replacement keeps the old item's position and returns false; e.g. if "Click"
                // sits at index 2, an item named "click" replaces it at index 2.
                this[this.IndexOf(scriptInfo)] = item;
            }

            return false;
        }
    }
}
