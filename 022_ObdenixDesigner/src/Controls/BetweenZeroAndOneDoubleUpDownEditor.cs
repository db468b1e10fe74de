/*
 * Property-grid double spinner that accepts values from 0.0 to 1.0 in steps of 0.1, made by
 * setting limits on the base editor's control.
 */
namespace Obdenix.Designer.Controls
{
    public class BetweenZeroAndOneDoubleUpDownEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.DoubleUpDownEditor
    {
        protected override Xceed.Wpf.Toolkit.DoubleUpDown CreateEditor()
        {
            var editor = base.CreateEditor();
            editor.Minimum = 0.0;
            editor.Maximum = 1.0;
            editor.Increment = 0.1;

            return editor;
        }
    }
}
