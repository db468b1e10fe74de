/*
 * Describes one property whose value is stored in a BacNetPropertyObject and found by this
 * descriptor's name. Type, display name and description are fixed at construction and also exposed
 * as attributes.
 */
using System;
using System.ComponentModel;

namespace Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;

public class DynamicPropertyDescriptor : PropertyDescriptor
{
    private readonly Type _propertyType;
    private readonly string _displayName;
    private readonly string _description;

    /// <summary>
    /// A null displayName falls back to name and a null description to an empty string, the same
    /// way in the attributes and the overrides.
    /// </summary>
    public DynamicPropertyDescriptor(string name, Type propertyType,
        string displayName = null, string description = null)
        : base(name, new Attribute[]
        {
            new DisplayNameAttribute(displayName ?? name),
            new DescriptionAttribute(description ?? string.Empty)
        })
    {
        _propertyType = propertyType;
        _displayName = displayName ?? name;
        _description = description ?? string.Empty;
    }

    public override Type ComponentType => typeof(BacNetPropertyObject);

    public override bool IsReadOnly => false;

    public override Type PropertyType => _propertyType;

    public override string DisplayName => _displayName;

    public override string Description => _description;

    public override bool CanResetValue(object component) => false;

    public override object GetValue(object component)
    {
        // The direct cast throws InvalidCastException for any component that is not a
        // BacNetPropertyObject.
        return ((BacNetPropertyObject)component).GetPropertyValue(Name);
    }

    public override void ResetValue(object component)
    {
    }

    /// <summary>
    /// The write is silently dropped when the object holds no value under this name.
    /// </summary>
    public override void SetValue(object component, object value)
    {
        ((BacNetPropertyObject)component).SetPropertyValue(Name, value);
    }

    public override bool ShouldSerializeValue(object component) => false;
}
