/*
 * A property grid editor for doubles limited to the 0 to 1 range, stepping by 0.1 per increment.
 */
namespace Obdenix.Designer.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Xceed.Wpf.Toolkit.PropertyGrid;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
    using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

    public class ZeroToOneDoubleUpDownEditor : DoubleUpDownEditor
    {
        protected override Xceed.Wpf.Toolkit.DoubleUpDown CreateEditor()
        {
            // Starts from the toolkit's standard DoubleUpDown and changes only its range and step.
            var editor = base.CreateEditor();
            editor.Minimum = 0;
            editor.Maximum = 1;
            editor.Increment = 0.1;
            return editor;
        }
    }
}
