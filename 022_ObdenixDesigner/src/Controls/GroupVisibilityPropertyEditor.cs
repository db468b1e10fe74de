/*
 * Shows a boolean property as a checkbox. Once loaded, it uses reflection to read a bool property
 * of the bound DesignPropertyInfo and decides from it whether the checkbox can be edited. The
 * property named by Parameter is tried first; otherwise Is{EditorPropertyName}Locked is used, and
 * a true value disables the checkbox.
 */
using System;
using System.Reflection;
using System.Windows;
using Obdenix.Designer.DataModels;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer.Controls;

public partial class GroupVisibilityPropertyEditor : TrueFalsePropertyEditor, IPropertyEditorParameterSupport
{
    public GroupVisibilityPropertyEditor()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        InputCheckBox.IsChecked = Value;
        if (BoundedObject is DesignPropertyInfo propertyInfo)
        {
            Type propertyType = propertyInfo.GetType();
            var setByParameterWasTrue = false;
            // A Parameter that names no property, or a property that is not a bool, falls through
            // to the lock-property lookup below.
            if (Parameter.IsNotNullOrWhiteSpace())
            {
                PropertyInfo parameterPropertyInfo = propertyType.GetProperty(Parameter);
                if (parameterPropertyInfo is not null && parameterPropertyInfo.PropertyType == typeof(bool))
                {
                    InputCheckBox.IsEnabled = !(bool)parameterPropertyInfo.GetValue(propertyInfo);
                    setByParameterWasTrue = true;
                }
            }
            // Example: with EditorPropertyName "Visible" the lookup is IsVisibleLocked. If that
            // property is missing or not a bool, IsEnabled keeps its current value.
            if (setByParameterWasTrue == false)
            {
                PropertyInfo visibleAndLockedPropertyInfo = propertyType.GetProperty("Is" + EditorPropertyName + "Locked");
                if (visibleAndLockedPropertyInfo is not null && visibleAndLockedPropertyInfo.PropertyType == typeof(bool))
                {
                    InputCheckBox.IsEnabled = !(bool)visibleAndLockedPropertyInfo.GetValue(propertyInfo);
                }
            }
        }
    }

    /// <summary>
    /// Writes the checkbox state back to Value, and a null IsChecked becomes false.
    /// </summary>
    private void OnInputCheckBoxUnChecked(object sender, RoutedEventArgs e) => Value = InputCheckBox.IsChecked.GetValueOrDefault();
}
