/*
 * Holds extension properties read from a Properties XML element and offers typed lookups by name.
 * Inserts and replacements silently drop null items and items with blank names, so every stored
 * property has a usable name. All lookups go through the string indexer. The typed getters return
 * the given default when a property is missing, and GetEnum also does so when the text does not
 * parse. ToEvaluatedPropertyCollection runs each value through the script evaluator before it is
 * handed to an extension.
 */
using Obdenix.ExtensionKit;
using Obdenix.Runtime;
using System.Xml.Linq;

namespace Obdenix.HUB.RuntimeWrapper.ExtensionKit;

internal class PropertyCollection : DataCollection<Property>
{
    /// <summary>
    /// Gives null when no property has the name; AddOrIgnore and AddOrUpdate depend on that.
    /// </summary>
    public new Property this[string name] => GetByStringSelector(name, p => p.Name);

    /// <summary>
    /// Drops bad items quietly instead of throwing, so FromXml skips Property elements whose Name
    /// is blank.
    /// </summary>
    protected override void InsertItem(int index, Property item)
    {
        if (item is not null && !item.Name.IsNullOrWhiteSpace())
        {
            base.InsertItem(index, item);
        }
    }

    protected override void SetItem(int index, Property item)
    {
        if (item is not null && !item.Name.IsNullOrWhiteSpace())
        {
            base.SetItem(index, item);
        }
    }

    /// <summary>
    /// Unlike the quiet insert, this throws for a blank name. It does not check for duplicates, so
    /// a second property with the same name is also stored.
    /// </summary>
    public void Add(string name, string value)
    {
        name.ThrowIfNullOrWhiteSpace(nameof(name));

        this.Add(new Property
        {
            Name = name,
            Value = value ?? string.Empty,
        });
    }

    public void AddOrIgnore(string name, string value)
    {
        if (this[name] is null)
        {
            this.Add(name, value);
        }
    }

    /// <summary>
    /// An update stores value exactly as given, null included, while a new property gets an empty
    /// string for null.
    /// </summary>
    public void AddOrUpdate(string name, string value)
    {
        var existing = this[name];
        if (existing is null)
        {
            this.Add(name, value);
        }
        else
        {
            existing.Value = value;
        }
    }

    /// <summary>
    /// Throws for a blank name, and returns defaultValue when the property is missing or its Value
    /// is null.
    /// </summary>
    public string Get(string name, string defaultValue = null)
    {
        return this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))]?.Value ?? defaultValue;
    }

    public bool GetBoolean(string name)
    {
        return this.GetBoolean(name, false);
    }

    public bool GetBoolean(string name, bool defaultValue)
    {
        var prop = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];
        if (prop is null)
        {
            // A missing property returns defaultValue.
            return defaultValue;
        }

        return prop.Value.AsBoolean(defaultValue);
    }

    public double GetDouble(string name)
    {
        return this.GetDouble(name, 0);
    }

    public double GetDouble(string name, double defaultValue)
    {
        var prop = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];
        if (prop is null)
        {
            // A missing property returns defaultValue.
            return defaultValue;
        }

        return prop.Value.AsDouble(defaultValue);
    }

    public int GetInteger(string name)
    {
        return this.GetInteger(name, 0);
    }

    public int GetInteger(string name, int defaultValue)
    {
        var prop = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))];
        if (prop is null)
        {
            // A missing property returns defaultValue.
            return defaultValue;
        }

        return prop.Value.AsInteger(defaultValue);
    }

    /// <summary>
    /// Enum.TryParse here is case-sensitive and also accepts numeric text, so "2" parses even when
    /// no member has that value.
    /// </summary>
    public TEnum GetEnum<TEnum>(string name, TEnum defaultValue)
        where TEnum : struct
    {
        var value = this[name.GetOrThrowIfNullOrWhiteSpace(nameof(name))]?.Value;
        if (value is not null &&
            Enum.TryParse(value, out TEnum result))
        {
            return result;
        }

        return defaultValue;
    }

    public static PropertyCollection FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Properties");

        var collection = new PropertyCollection();
        foreach (var subElement in element.Elements())
        {
            if (subElement.Name.LocalName.Equals("Property", StringComparison.Ordinal))
            {
                collection.Add(Property.FromXml(subElement));
            }
        }

        return collection;
    }

    /// <summary>
    /// Keys keep the original property names. The script ID for a value is baseID, an underscore
    /// and the converted name, so each property of an element gets its own ID.
    /// </summary>
    public KeyValueItemCollection ToEvaluatedPropertyCollection(CustomListPropertyDefinitionCollection propertyInputDefaults, string baseID)
    {
        var result = new KeyValueItemCollection();
        foreach (var property in this)
        {
            string id = baseID + "_" + ConvertHelper.ConvertToValidName(property.Name);
            string value = ScriptHelper.EvalText(id, property.Value, true);
            result.Add(property.Name, value);
        }
        return result;
    }
}
