/*
 * Uses BooleanPropertyEditor as the condition editor, with its ValueProperty carrying the
 * condition value.
 */
using System.Windows;

namespace Obdenix.Designer.Controls;

class ConditionBooleanPropertyEditor : ConditionEditor<BooleanPropertyEditor>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = BooleanPropertyEditor.ValueProperty;
    }
}
