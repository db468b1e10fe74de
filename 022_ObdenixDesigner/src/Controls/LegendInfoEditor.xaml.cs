/*
 * Code-behind for the legend info editor. Its constructor only calls InitializeComponent, which
 * loads the markup-defined elements and bindings.
 */
using System.Windows;
using System.Windows.Forms;
using Obdenix.Designer.DataModels;
using Clipboard = System.Windows.Clipboard;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;

namespace Obdenix.Designer.Controls
{
    public partial class LegendInfoEditor
    {
        public LegendInfoEditor()
        {
            InitializeComponent();
        }
    }
}
