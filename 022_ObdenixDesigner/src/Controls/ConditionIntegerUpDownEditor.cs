/*
 * Condition editor using an IntegerUpDown bound through UpDownBase<int?>.ValueProperty, with the
 * control's range left unchanged.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer.Controls;

internal class ConditionIntegerUpDownEditor : ConditionEditor<IntegerUpDown>
{
    protected override void SetValueDependencyProperty()
    {
        ValueProperty = UpDownBase<int?>.ValueProperty;
    }
}
