/*
 * Keeps a list of named string settings that rejects blank names, with lookup by name and typed
 * reads that fall back to a default when a property is missing or its text does not convert. Add,
 * AddOrIgnore and AddOrUpdate differ only in how an existing name is treated, and FromXml builds
 * the collection from a Properties element.
 */
using System;
using System.Xml.Linq;
using Obdenix.Designer;


namespace Obdenix.Runtime
{
    class PropertyCollection : DataCollection<Property>
    {
        public Property this[string name]
        {
            get => this.GetByStringSelector(name, p => p.Name);
        }

        /// <summary>
        /// Null items and items whose name is null, empty or whitespace are dropped without an
        /// error; SetItem applies the same rule and leaves the old item in place.
        /// </summary>
        protected override void InsertItem(int index, Property item)
        {
            if (item != null && !item.Name.IsNullOrWhiteSpace())
            {
                base.InsertItem(index, item);
            }
        }

        protected override void SetItem(int index, Property item)
        {
            if (item != null && !item.Name.IsNullOrWhiteSpace())
            {
                base.SetItem(index, item);
            }
        }

        public void Add(string name, string value)
        {
            name.ThrowIfNullOrWhiteSpace(nameof(name));
            
            // A null value is stored as an empty string; the name is not checked against existing
            // entries, so duplicates can be added here.
            this.Add(new Property { Name = name, Value = value ?? string.Empty });
        }

        public void AddOrIgnore(string name, string value)
        {
            var property = this[name];

            if (property == null)
            {
                this.Add(name, value);
            }
        }

        public void AddOrUpdate(string name, string value)
        {
            var property = this[name];

            if (property == null)
            {
                this.Add(name, value);
            }
            else
            {
                // Unlike Add, the existing property takes value as given, so a null value stays
                // null rather than becoming empty.
                property.Value = value;
            }
        }

        public string Get(string name, string defaultValue = null)
        {
            // The name is validated before the lookup; a missing property or a null value yields
            // defaultValue.
            return this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))]?.Value ?? defaultValue;
        }

        public bool GetBoolean(string name)
        {
            return this.GetBoolean(name, false);
        }

        public bool GetBoolean(string name, bool defaultValue)
        {
            var property = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];

            // A missing property returns defaultValue.
            if (property == null) return defaultValue;

            return property.Value.AsBoolean(defaultValue);
        }

        public double GetDouble(string name)
        {
            return this.GetDouble(name, 0);
        }

        public double GetDouble(string name, double defaultValue)
        {
            var property = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];

            // A missing property returns defaultValue.
            if (property == null) return defaultValue;

            return property.Value.AsDouble(defaultValue);
        }

        public int GetInteger(string name)
        {
            return this.GetInteger(name, 0);
        }

        public int GetInteger(string name, int defaultValue)
        {
            var property = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];

            // A missing property returns defaultValue.
            if (property == null) return defaultValue;

            return property.Value.AsInteger(defaultValue);
        }

        public TEnum GetEnum<TEnum>(string name, TEnum defaultValue) where TEnum : struct
        {
            var text = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))]?.Value;
            var value = defaultValue;

            // Enum.TryParse also accepts numeric text and sets value to default(TEnum) when it
            // fails, which is why defaultValue is returned explicitly; name matching is
            // case-sensitive.
            if (text != null && Enum.TryParse<TEnum>(text, out value))
            {
                return value;
            }

            return defaultValue;
        }

        public static PropertyCollection FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Properties");

            var collection = new PropertyCollection();

            foreach (var subElement in element.Elements())
            {
                // Only direct children named exactly Property are read; other children are
                // skipped, and entries with blank names are dropped by InsertItem.
                if (subElement.Name.LocalName.Equals("Property", StringComparison.Ordinal))
                {
                    collection.Add(Property.FromXml(subElement));
                }
            }

            return collection;
        }
    }
}
