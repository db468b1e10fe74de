/*
 * Base for item sources whose entries are numbers with display text; subclasses pass an id and a
 * number-to-text map.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    public abstract class DoubleListItemsSource : IItemsSource
    {
        /// <summary>
        /// Static, so it is shared by every subclass and instance: the first GetValues for an id
        /// builds that id's list from the calling instance's map, and any later instance with the
        /// same id gets that list back, whatever map it was given.
        /// </summary>
        private static readonly Dictionary<string, ItemCollection> _sValues = new Dictionary<string, ItemCollection>();

        private readonly string _id;
        private readonly IDictionary<double, string> _items;

        protected DoubleListItemsSource(string id, IDictionary<double, string> items)
        {
            this._id = id;
            // A null map becomes empty, so GetValues then yields an empty list.
            _items = items ?? new Dictionary<double, string>();
        }

        public ItemCollection GetValues()
        {
            if (!_sValues.ContainsKey(_id))
            {
                var values = new ItemCollection();

                foreach (KeyValuePair<double, string> pair in _items)
                {
                    // The key is the stored value and the text its display name, so an entry 1.5
                    // with text "Wide" shows Wide and yields 1.5.
                    values.Add(pair.Key, pair.Value);
                }

                _sValues.Add(_id, values);
            }

            return _sValues[_id];
        }
    }
}
