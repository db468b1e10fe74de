/*
 * Property-grid integer spinner that accepts whole numbers from 1 to 4 in steps of 1, made by
 * setting limits on the base editor's control.
 */
namespace Obdenix.Designer.Controls
{
    public class BetweenOneAndFourIntegerUpDownEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.IntegerUpDownEditor
    {
        protected override Xceed.Wpf.Toolkit.IntegerUpDown CreateEditor()
        {
            var editor = base.CreateEditor();
            editor.Minimum = 1;
            editor.Maximum = 4;
            editor.Increment = 1;

            return editor;
        }
    }
}
