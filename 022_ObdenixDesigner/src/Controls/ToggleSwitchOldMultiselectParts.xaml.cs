/*
 * UserControl code-behind that just loads its compiled XAML markup in the constructor, with no
 * further logic.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ToggleSwitchOldMultiselectParts.xaml
    /// </summary>
    public partial class ToggleSwitchOldMultiselectParts : UserControl
    {
        public ToggleSwitchOldMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
