/*
 * Gives a property-grid style consumer a runtime-built set of named properties through
 * ICustomTypeDescriptor. Values live in a name-keyed dictionary and descriptors in a list.
 * DynamicPropertyDescriptor instances reach back into this object by name through GetPropertyValue
 * and SetPropertyValue. Adding a property registers a value and a descriptor together. Adding a
 * bare descriptor registers only the descriptor, so its value reads as null and cannot be set
 * until a value with that name exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;

public class BacNetPropertyObject : ICustomTypeDescriptor
{
    public void ClearProperties()
    {
        _properties.Clear();
        _propertyDescriptors.Clear();
    }

    private readonly Dictionary<string, object> _properties = new();
    private readonly List<PropertyDescriptor> _propertyDescriptors = new();

    public void AddProperty(string name, object value, string displayName = null, string description = null)
    {
        if (string.IsNullOrEmpty(name))
            return;

        lock (_properties)
        {
            // A repeated name overwrites the stored value, but a second descriptor is still
            // appended below, so GetProperties then lists that name twice.
            _properties[name] = value;
        }

        // The declared type comes from the value's runtime type, so a null value is typed as
        // object.
        var propertyDescriptor = new DynamicPropertyDescriptor(
            name,
            value?.GetType() ?? typeof(object),
            displayName ?? name,
            description);

        _propertyDescriptors.Add(propertyDescriptor);
    }

    public void AddProperty(PropertyDescriptor propertyDescriptor)
    {
        if (propertyDescriptor == null) return;
        _propertyDescriptors.Add(propertyDescriptor);
    }

    public object GetPropertyValue(string propertyName)
    {
        return _properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public void SetPropertyValue(string propertyName, object value)
    {
        // Unknown names are ignored rather than added, so a write only succeeds for names first
        // registered through AddProperty with a value.
        if (_properties.ContainsKey(propertyName))
        {
            _properties[propertyName] = value;
        }
    }

    public string[] GetPropertyNames()
    {
        // Names are taken from the descriptor list, so they include bare descriptors that have no
        // stored value.
        return _propertyDescriptors.Select(x => x.Name).ToArray();
    }

    // ICustomTypeDescriptor Implementation
    public AttributeCollection GetAttributes()
    {
        return AttributeCollection.Empty;
    }

    public string GetClassName()
    {
        return GetType().Name;
    }

    public string GetComponentName()
    {
        return null;
    }

    public TypeConverter GetConverter()
    {
        return null;
    }

    public EventDescriptor GetDefaultEvent()
    {
        return null;
    }

    public PropertyDescriptor GetDefaultProperty()
    {
        return null;
    }

    public object GetEditor(Type editorBaseType)
    {
        return null;
    }

    public EventDescriptorCollection GetEvents()
    {
        return EventDescriptorCollection.Empty;
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
    {
        return GetEvents(attributes);
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
        return EventDescriptorCollection.Empty;
    }

    public PropertyDescriptorCollection GetProperties()
    {
        // Builds the collection from an array copy, so properties added later do not show up in a
        // collection already handed out.
        return new PropertyDescriptorCollection(_propertyDescriptors.ToArray());
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
    {
        return GetProperties(attributes);
    }

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        // The attribute filter is ignored, and every descriptor is returned whatever attributes
        // are asked for.
        return GetProperties();
    }

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
        return this;
    }
}
