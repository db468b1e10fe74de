/*
 * Loads the markup-defined multiselect editor parts for the old checkbox.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public partial class CheckBoxOldMultiselectParts : UserControl
{
    public CheckBoxOldMultiselectParts()
    {
        InitializeComponent();
    }
}
