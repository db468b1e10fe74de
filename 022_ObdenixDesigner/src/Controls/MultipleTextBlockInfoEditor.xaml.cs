namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for MultipleTextBlockInfoEditor.xaml
/// </summary>
public partial class MultipleTextBlockInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Editor shown when several text labels are selected at once.
    /// </summary>
    public MultipleTextBlockInfoEditor()
    {
        InitializeComponent();
    }
}
