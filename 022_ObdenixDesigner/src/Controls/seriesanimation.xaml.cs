/*
 * Code-behind for the series animation settings control. Its constructor only calls
 * InitializeComponent to load the markup-defined layout and bindings.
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
    public partial class SeriesAnimation
    {
        public SeriesAnimation()
        {
            InitializeComponent();
        }
    }
}
