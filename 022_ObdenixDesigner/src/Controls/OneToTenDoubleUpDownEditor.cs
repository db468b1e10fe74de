/*
 * Gives the property grid a double spinner limited to the range 1 to 10 that steps by whole units.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Obdenix.Designer.Controls;

public class OneToTenDoubleUpDownEditor : DoubleUpDownEditor
{
    protected override DoubleUpDown CreateEditor()
    {
        DoubleUpDown doubleUpDown = base.CreateEditor();
        doubleUpDown.Minimum = 1;
        doubleUpDown.Maximum = 10;
        doubleUpDown.Increment = 1;
        return doubleUpDown;
    }
}
