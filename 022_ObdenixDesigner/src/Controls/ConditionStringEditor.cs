/*
 * Condition editor that edits the value as plain text in a TextBox bound through
 * TextBox.TextProperty.
 */
namespace Obdenix.Designer.Controls;

public class ConditionStringEditor : ConditionEditor<System.Windows.Controls.TextBox>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = System.Windows.Controls.TextBox.TextProperty;
    }
}
