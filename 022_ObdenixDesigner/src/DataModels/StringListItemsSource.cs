/*
 * Builds a property-grid item list from a key/value map, caching one ItemCollection per id for
 * every subclass.
 */
using System.Collections.Generic;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    public abstract class StringListItemsSource : IItemsSource
    {
        /// <summary>
        /// Static, so the first instance asked for an id fixes its list; later instances with the
        /// same id get that list, whatever their own items.
        /// </summary>
        private static readonly Dictionary<string, ItemCollection> _values = new();
        private readonly string _id;
        private readonly IDictionary<string, string> _items;

        protected StringListItemsSource(string id, IDictionary<string, string> items)
        {
            _id = id;
            _items = items ?? new Dictionary<string, string>();
        }

        public ItemCollection GetValues()
        {
            if (!_values.ContainsKey(_id))
            {
                var itemCollection = new ItemCollection();
                foreach (var pair in _items)
                    itemCollection.Add(pair.Key, pair.Value);
                _values.Add(_id, itemCollection);
            }

            return _values[_id];
        }
    }
}
