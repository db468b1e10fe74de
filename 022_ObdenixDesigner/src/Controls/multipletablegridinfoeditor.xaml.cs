/*
 * Code-behind for the multiple table grid info editor; it only loads its XAML-defined layout, no
 * logic.
 */
using System.Windows;
using Obdenix.Designer.Editors;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleTableGridInfoEditor.xaml
    /// </summary>
    public partial class MultipleTableGridInfoEditor
    {
        public MultipleTableGridInfoEditor()
        {
            InitializeComponent();
        }
    }
}
