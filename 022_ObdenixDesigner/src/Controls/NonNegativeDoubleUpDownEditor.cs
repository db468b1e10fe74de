/*
 * Property-grid double editor that sets Minimum to 0 on the DoubleUpDown built by the base Xceed
 * editor and leaves the base's other settings unchanged.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Obdenix.Designer.Controls;

public class NonNegativeDoubleUpDownEditor : DoubleUpDownEditor
{
    protected override DoubleUpDown CreateEditor()
    {
        var doubleUpDown = base.CreateEditor();
        doubleUpDown.Minimum = 0;
        return doubleUpDown;
    }
}
