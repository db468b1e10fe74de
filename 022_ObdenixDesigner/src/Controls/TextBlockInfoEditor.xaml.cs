namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextBlockInfoEditor.xaml
/// </summary>
public partial class TextBlockInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Property editor for a single text label.
    /// </summary>
    public TextBlockInfoEditor()
    {
        InitializeComponent();
    }
}
