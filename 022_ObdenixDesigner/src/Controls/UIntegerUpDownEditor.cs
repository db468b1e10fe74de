/*
 * Xceed property-grid integer editor whose spinner has a minimum of zero, so negative values
 * cannot be chosen.
 */
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Obdenix.Designer.Controls
{
    public class UIntegerUpDownEditor : IntegerUpDownEditor
    {
        protected override IntegerUpDown CreateEditor()
        {
            IntegerUpDown editor = base.CreateEditor();
            editor.Minimum = new int?(0);
            return editor;
        }
    }
}
