/*
 * Condition editor using an IntegerUpDown with Minimum 0, bound through
 * UpDownBase<int?>.ValueProperty; the opacity and shadow-depth editors extend its CreateEditor to
 * add a Maximum.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer.Controls;

internal class ConditionNonNegativeIntegerUpDownEditor : ConditionEditor<IntegerUpDown>
{
    protected override IntegerUpDown CreateEditor()
    {
        var editor = base.CreateEditor();
        ((UpDownBase<int?>)editor).Minimum = 0;
        return editor;
    }

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = UpDownBase<int?>.ValueProperty;
    }
}
