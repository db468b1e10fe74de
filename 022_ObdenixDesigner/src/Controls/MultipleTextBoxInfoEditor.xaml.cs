namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for MultipleTextBoxInfoEditor.xaml
/// </summary>
public partial class MultipleTextBoxInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Editor shown when several input boxes are selected at once.
    /// </summary>
    public MultipleTextBoxInfoEditor()
    {
        InitializeComponent();
    }
}
