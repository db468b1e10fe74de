namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for MultipleTileInfoEditor.xaml
/// </summary>
public partial class MultipleTileInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Editor shown when several tiles are selected at once.
    /// </summary>
    public MultipleTileInfoEditor()
    {
        InitializeComponent();
    }
}
