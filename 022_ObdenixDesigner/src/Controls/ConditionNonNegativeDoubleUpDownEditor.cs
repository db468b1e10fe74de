/*
 * Condition editor using a DoubleUpDown bound through UpDownBase<double?>.ValueProperty;
 * CreateEditor builds the base control and sets its Minimum to 0 so the value cannot go below
 * zero.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer.Controls;

internal class ConditionNonNegativeDoubleUpDownEditor : ConditionEditor<DoubleUpDown>
{
    protected override DoubleUpDown CreateEditor()
    {
        var editor = base.CreateEditor();
        ((UpDownBase<double?>)editor).Minimum = 0;
        return editor;
    }

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = UpDownBase<double?>.ValueProperty;
    }
}
