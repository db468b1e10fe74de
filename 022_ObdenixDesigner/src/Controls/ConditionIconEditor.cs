/*
 * Condition editor that binds an IconPropertyEditor through PropertyEditor<string>.ValueProperty.
 */
namespace Obdenix.Designer.Controls;

internal class ConditionIconEditor : ConditionEditor<IconPropertyEditor>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = PropertyEditor<string>.ValueProperty;
    }
}
