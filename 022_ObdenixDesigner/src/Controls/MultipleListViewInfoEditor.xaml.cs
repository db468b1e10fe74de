namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for MultipleListViewInfoEditor.xaml
/// </summary>
public partial class MultipleListViewInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Only loads the XAML layout; drag-and-drop visibility logic is not applied here.
    /// </summary>
    public MultipleListViewInfoEditor()
    {
        InitializeComponent();
    }
}
