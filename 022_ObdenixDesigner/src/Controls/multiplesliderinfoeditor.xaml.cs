/*
 * Code-behind for the multiple slider info editor; it only loads its XAML-defined layout and adds
 * no logic.
 */
using System.Windows;
using Obdenix.Designer.Editors;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleSliderInfoEditor.xaml
    /// </summary>
    public partial class MultipleSliderInfoEditor
    {
        public MultipleSliderInfoEditor()
        {
            InitializeComponent();
        }
    }
}
