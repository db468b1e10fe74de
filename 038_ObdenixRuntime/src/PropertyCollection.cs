/*
 * Keeps named string settings and reads them back as text, bool, double, int or enum, falling back
 * to a caller's default when a name is missing. FromXml fills it from a Properties element, and
 * the getters and AddOrIgnore/AddOrUpdate all find items through the name indexer.
 */
using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    internal class PropertyCollection : DataCollection<Property>
    {
        public Property this[string name] => GetByStringSelector(name, p => p.Name);

        /// <summary>
        /// Null items and items with a blank name are dropped without error, so Add(Property) can
        /// silently do nothing, while Add(name, value) throws first.
        /// </summary>
        protected override void InsertItem(int index, Property item)
        {
            if (item != null && !item.Name.IsNullOrWhiteSpace())
                base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Property item)
        {
            if (item != null && !item.Name.IsNullOrWhiteSpace())
                base.SetItem(index, item);
        }

        public void Add(string name, string value)
        {
            name.ThrowIfNullOrWhiteSpace(nameof(name));

            Add(new Property { Name = name, Value = value ?? String.Empty });
        }

        public void AddOrIgnore(string name, string value)
        {
            // The first stored value wins; later calls for the same name leave it untouched.
            if (this[name] == null)
                Add(name, value);
        }

        public void AddOrUpdate(string name, string value)
        {
            var property = this[name];
            // An existing Property is changed in place and a null value stays null, whereas a new
            // one stores null as empty.
            if (property == null) Add(name, value);
            else property.Value = value;
        }

        public string Get(string name, string defaultValue = null)
        {
            // A blank name throws instead of returning defaultValue; a missing property or a null
            // value gives defaultValue.
            return this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))]?.Value ?? defaultValue;
        }

        public bool GetBoolean(string name)
        {
            return GetBoolean(name, false);
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            var item = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];
            // A missing property yields defaultValue, as does stored text that does not convert.
            return item == null ? defaultValue : item.Value.AsBoolean(defaultValue);
        }

        public double GetDouble(string name)
        {
            return GetDouble(name, 0.0);
        }

        public double GetDouble(string name, double defaultValue)
        {
            var item = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];
            // A missing property yields defaultValue. For example, a missing LoggingPanelWidth
            // reads as -1.
            return item == null ? defaultValue : item.Value.AsDouble(defaultValue);
        }

        public int GetInteger(string name)
        {
            return GetInteger(name, 0);
        }

        public int GetInteger(string name, int defaultValue)
        {
            var item = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];
            // A missing property yields defaultValue, as does stored text that does not convert.
            return item == null ? defaultValue : item.Value.AsInteger(defaultValue);
        }

        public TEnum GetEnum<TEnum>(string name, TEnum defaultValue)
            where TEnum : struct
        {
            var value = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))]?.Value;
            TEnum result = defaultValue;
            // TryParse here is case-sensitive and leaves result at default(TEnum) on failure,
            // hence the explicit fallback. With LogLevel, "Warning" gives Warning, while "warning"
            // gives defaultValue.
            return value != null && Enum.TryParse(value, out result) ? result : defaultValue;
        }

        public static PropertyCollection FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Properties");

            var result = new PropertyCollection();
            foreach (var item in element.Elements())
            {
                // Other child elements are skipped, and names are not checked for duplicates, so a
                // repeated name adds a second entry.
                if (item.Name.LocalName.Equals("Property", StringComparison.Ordinal))
                    result.Add(Property.FromXml(item));
            }

            return result;
        }
    }
}
