/*
 * Edits condition colors with PropertyGridEditorNullableColorPicker, binding the value through
 * ColorPicker.SelectedColorProperty.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Controls;

class ConditionColorEditor : ConditionEditor<PropertyGridEditorNullableColorPicker>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = ColorPicker.SelectedColorProperty;
    }
}
