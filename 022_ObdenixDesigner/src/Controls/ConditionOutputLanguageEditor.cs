
/*
 * Condition editor that binds an OutputLanguagePropertyEditor through
 * PropertyEditor<string>.ValueProperty.
 */
namespace Obdenix.Designer.Controls;

internal class ConditionOutputLanguageEditor : ConditionEditor<OutputLanguagePropertyEditor>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = PropertyEditor<string>.ValueProperty;
    }
}
