/*
 * Code-behind for the axis gridlines control. Its constructor only calls InitializeComponent to
 * load the elements and bindings declared in the markup.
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
    public partial class AxisGridlines
    {
        public AxisGridlines()
        {
            InitializeComponent();
        }
    }
}
