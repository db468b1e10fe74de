/*
 * Integer editor for opacity limited to 0 through 100: the non-negative base sets the Minimum and
 * this override adds Maximum 100.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer.Controls;

internal class ConditionOpacityEditor : ConditionNonNegativeIntegerUpDownEditor
{
    protected override IntegerUpDown CreateEditor()
    {
        var editor = base.CreateEditor();
        ((UpDownBase<int?>)editor).Maximum = 100;
        return editor;
    }
}
