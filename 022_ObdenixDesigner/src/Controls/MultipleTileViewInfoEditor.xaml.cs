namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for MultipleTileViewInfoEditor.xaml
/// </summary>
public partial class MultipleTileViewInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Editor shown when several tile lists are selected at once.
    /// </summary>
    public MultipleTileViewInfoEditor()
    {
        InitializeComponent();
    }
}
