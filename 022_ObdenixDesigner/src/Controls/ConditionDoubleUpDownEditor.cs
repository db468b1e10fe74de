/*
 * Edits a numeric condition value in an Xceed DoubleUpDown through its Value property.
 */
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Controls;

internal class ConditionDoubleUpDownEditor : ConditionEditor<DoubleUpDown>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = DoubleUpDown.ValueProperty;
    }
}
