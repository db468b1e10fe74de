/*
 * Integer spinner for percentages, limited to 0–100 in steps of 10, with the condition editor's
 * value converter replaced by PercentToDoubleConverter.
 */
using System.Windows.Data;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Controls;

internal class PercentIntegerUpDownEditor : ConditionIntegerUpDownEditor
{
    protected override IntegerUpDown CreateEditor()
    {
        IntegerUpDown integerUpDown = base.CreateEditor();
        integerUpDown.Minimum = 0;
        integerUpDown.Maximum = 100;
        integerUpDown.Increment = 10;
        return integerUpDown;
    }

    protected override IValueConverter CreateValueConverter()
    {
        return PercentToDoubleConverter.Instance;
    }
}
