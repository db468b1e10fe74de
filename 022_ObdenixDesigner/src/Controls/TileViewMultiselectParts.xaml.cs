using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TileViewMultiselectParts.xaml
/// </summary>
public partial class TileViewMultiselectParts : UserControl
{
    /// <summary>
    /// Shared markup part used by the tile list editors.
    /// </summary>
    public TileViewMultiselectParts()
    {
        InitializeComponent();
    }
}
