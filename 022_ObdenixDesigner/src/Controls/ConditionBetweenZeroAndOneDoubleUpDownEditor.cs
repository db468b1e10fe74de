/*
 * Gives conditions a DoubleUpDown editor limited to the range 0 to 1, with its nullable-double
 * ValueProperty carrying the value.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Obdenix.Designer.Controls;

internal class ConditionBetweenZeroAndOneDoubleUpDownEditor : ConditionEditor<DoubleUpDown>
{
    protected override DoubleUpDown CreateEditor()
    {
        var editor = base.CreateEditor();

        editor.Minimum = 0;
        editor.Maximum = 1;
        // One spin step moves by 0.1, so ten steps cover the whole range.
        editor.Increment = 0.1;

        return editor;
    }

    protected override void SetValueDependencyProperty()
    {
        ValueProperty = UpDownBase<double?>.ValueProperty;
    }

}
