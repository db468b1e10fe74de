/*
 * Loads the markup-defined multiselect editor parts for the ComboBox.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public partial class ComboBoxMultiselectParts : UserControl
{
    public ComboBoxMultiselectParts()
    {
        InitializeComponent();
    }
}
