/*
 * Loads the markup-defined multiselect editor parts for the date picker.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public partial class DatePickerMultiselectParts : UserControl
{
    public DatePickerMultiselectParts()
    {
        InitializeComponent();
    }
}
