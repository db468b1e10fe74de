/*
 * Code-behind for a multi-selection radio-button panel; its constructor loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for RadioButtonOldMultiselectParts.xaml
    /// </summary>
    public partial class RadioButtonOldMultiselectParts : UserControl
    {
        public RadioButtonOldMultiselectParts()
        {
            InitializeComponent();
        }
    }
}
