/*
 * Code-behind for the rectangle editor panel shown for a multiple selection. It declares only a
 * constructor, which loads the XAML layout; any other behaviour comes from
 * MultipleControlEditorBase or the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    ///     Interaction logic for MultipleRectangleInfoEditor.xaml
    /// </summary>
    public partial class MultipleRectangleInfoEditor : MultipleControlEditorBase
    {
        public MultipleRectangleInfoEditor()
        {
            // Named elements from the markup become usable after this call returns.
            InitializeComponent();
        }
    }
}
