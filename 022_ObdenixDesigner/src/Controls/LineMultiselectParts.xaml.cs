using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for LineMultiselectParts.xaml
    /// </summary>
    public partial class LineMultiselectParts : UserControl
    {
        /// <summary>
        /// Plain user control holding the line fields shared by multiple selection editors.
        /// </summary>
        public LineMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
