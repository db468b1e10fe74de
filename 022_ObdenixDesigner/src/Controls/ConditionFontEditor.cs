/*
 * Edits a font condition value through FontPropertyEditor's Value dependency property.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.Controls;

internal class ConditionFontEditor : ConditionEditor<FontPropertyEditor>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = FontPropertyEditor.ValueProperty;
    }
}
