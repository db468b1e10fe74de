/*
 * Loads the markup-defined multiselect editor parts for the ellipse.
 */
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public partial class EllipseMultiselectParts : UserControl
{
    public EllipseMultiselectParts()
    {
        InitializeComponent();
    }
}
