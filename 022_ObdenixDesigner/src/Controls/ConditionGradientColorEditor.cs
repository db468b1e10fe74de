/*
 * Condition editor using a nullable color picker switched to gradient mode and bound through the
 * picker's own ValueProperty.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Controls;

internal class ConditionGradientColorEditor : ConditionEditor<PropertyGridEditorNullableColorPicker>
{
    protected override void SetValueDependencyProperty()
    {
        this.Editor.UseGradient = true;
        ValueProperty = PropertyGridEditorNullableColorPicker.ValueProperty;
    }
}
