/*
 * Plugs a CustomAnimationSelectionBox into ConditionEditor, with its DefinitionProperty as the
 * property that carries the condition value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

class ConditionAnimationPropertyEditor : ConditionEditor<CustomAnimationSelectionBox>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = CustomAnimationSelectionBox.DefinitionProperty;
    }
}
