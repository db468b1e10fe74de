/*
 * Code-behind for a multi-selection rectangle panel; its constructor loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for RectangleMultiselectParts.xaml
    /// </summary>
    public partial class RectangleMultiselectParts : UserControl
    {
        public RectangleMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
