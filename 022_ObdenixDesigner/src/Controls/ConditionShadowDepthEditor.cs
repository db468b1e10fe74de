/*
 * Integer editor limited to 0 through 10, taking the Minimum from the non-negative base and adding
 * Maximum 10.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer.Controls;

internal class ConditionShadowDepthEditor : ConditionNonNegativeIntegerUpDownEditor
{
    protected override IntegerUpDown CreateEditor()
    {
        var editor = base.CreateEditor();
        ((UpDownBase<int?>)editor).Maximum = 10;
        return editor;
    }
}
