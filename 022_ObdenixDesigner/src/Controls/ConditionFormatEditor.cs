/*
 * Condition editor that binds a FormatPropertyEditor through PropertyEditor<string>.ValueProperty.
 */
namespace Obdenix.Designer.Controls;

internal class ConditionFormatEditor : ConditionEditor<FormatPropertyEditor>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = PropertyEditor<string>.ValueProperty;
    }
}
