/*
 * Edits an enum-typed condition value through a ComboBox whose items pair each enum name with a
 * display name. It accepts only properties whose type is an enum and converts between stored name
 * strings, enum values and the underlying integer text.
 */
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ItemCollection = Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection;

namespace Obdenix.Designer.Controls;

internal class ConditionEnumEditor : ConditionEditor<ComboBox>
{
    /// <summary>
    /// A static cache shared by all instances: each enum type's item list is built once and reused
    /// by every later editor for that type.
    /// </summary>
    private static readonly Dictionary<Type, ItemCollection> _enumItemsMap = new();

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = Selector.SelectedValueProperty;
    }

    protected override void AdjustEditor(ThenBlockItem thenBlockItem)
    {
        if (thenBlockItem?.Property?.PropertyType?.IsEnum == true)
        {
            if (Editor != null)
            {
                Editor.SelectedValuePath = "Value";
                Editor.DisplayMemberPath = "DisplayName";
                Editor.ItemsSource = GetEnumValues(thenBlockItem.Property.PropertyType);
            }

            base.AdjustEditor(thenBlockItem);
        }
        else
        {
            // Any property that is not an enum, and a missing property, ends here rather than
            // producing an empty combo box.
            throw new NotSupportedException("Property type must an enumeration type. [ConditionEnumEditor]");
        }
    }

    protected override object GetEditorControlValue(ThenBlockItem thenBlockItem)
    {
        // A stored name such as "Center" is parsed into the enum value; if parsing fails, the
        // original value is returned unchanged.
        if (thenBlockItem?.Value is string stringValue)
        {
            try
            {
                return Enum.Parse(thenBlockItem?.Property?.PropertyType, stringValue);
            }
            catch
            {
                // Do nothing
            }
        }

        return thenBlockItem?.Value;
    }

    public override string GetStringValueFromEditorValue(ThenBlockItem thenBlockItem)
    {
        if (thenBlockItem?.Property?.PropertyType?.IsEnum == true)
        {
            try
            {
                // Returns the enum member's integer value as text; if the member's value is 1,
                // this returns "1". A parse failure falls through to the exception below.
                return ((int)Enum.Parse(thenBlockItem.Property.PropertyType, thenBlockItem.Value?.ToString())).ToString();
            }
            catch
            {
                // Do nothing
            }
        }

        throw new NotSupportedException("Property type must an enumeration type. [ConditionEnumEditor]");
    }

    protected static ItemCollection GetEnumValues(Type propertyType)
    {
        if (!_enumItemsMap.ContainsKey(propertyType))
        {
            var itemCollection = new ItemCollection();
            var names = Enum.GetNames(propertyType);
            // A member's DescriptionAttribute text becomes its display name; a member without one
            // is listed under its own name.
            foreach (var name in names)
                if (propertyType.GetMember(name)[0].GetCustomAttributes(typeof(DescriptionAttribute), false) is { Length: > 0 } attrs)
                    itemCollection.Add(name, (attrs[0] as DescriptionAttribute)!.Description);
                else
                    itemCollection.Add(name);
            _enumItemsMap.Add(propertyType, itemCollection);
        }

        return _enumItemsMap[propertyType];
    }
}
