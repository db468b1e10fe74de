using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TileMultiselectParts.xaml
/// </summary>
public partial class TileMultiselectParts : UserControl
{
    /// <summary>
    /// Shared markup part used by the tile editors.
    /// </summary>
    public TileMultiselectParts()
    {
        InitializeComponent();
    }
}
