using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for IconMultiselectParts.xaml
    /// </summary>
    public partial class IconMultiselectParts : UserControl
    {
        /// <summary>
        /// Plain user control holding the icon fields shared by multiple selection editors.
        /// </summary>
        public IconMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
