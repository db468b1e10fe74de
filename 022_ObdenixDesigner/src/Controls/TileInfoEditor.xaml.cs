using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TileInfoEditor.xaml
/// </summary>
public partial class TileInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Property editor for a single tile.
    /// </summary>
    public TileInfoEditor()
    {
        InitializeComponent();
    }
}
