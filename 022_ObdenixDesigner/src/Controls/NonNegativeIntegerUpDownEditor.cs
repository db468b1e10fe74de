/*
 * Gives the property grid an integer spinner that works like the toolkit's default one but does
 * not allow values below zero.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Obdenix.Designer.Controls;

public class NonNegativeIntegerUpDownEditor : IntegerUpDownEditor
{
    protected override IntegerUpDown CreateEditor()
    {
        IntegerUpDown integerUpDown = base.CreateEditor();
        integerUpDown.Minimum = 0;
        return integerUpDown;
    }
}
