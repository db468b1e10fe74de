/*
 * Code-behind for the rectangle property editor, derived from ControlEditorBase. Its constructor
 * only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    ///     Interaction logic for RectangleInfoEditor.xaml
    /// </summary>
    public partial class RectangleInfoEditor : ControlEditorBase
    {
        public RectangleInfoEditor()
        {
            // Builds the element tree from the markup.
            InitializeComponent();
        }
    }
}
