/*
 * Replaces the toolkit color editor's control with a nullable color picker and binds the edited
 * value through the picker's SelectedColor property.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Obdenix.Designer.Controls;

internal class NullableColorEditor : ColorEditor
{
    protected override ColorPicker CreateEditor()
    {
        return new PropertyGridEditorNullableColorPicker();
    }

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = ColorPicker.SelectedColorProperty;
    }
}
