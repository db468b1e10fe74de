/*
 * Uses a CheckBox as the condition editor; its IsChecked state (true, false or null) carries the
 * value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Obdenix.Designer.Controls;

public class ConditionBooleanEditor : ConditionEditor<CheckBox>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = ToggleButton.IsCheckedProperty;
    }
}
