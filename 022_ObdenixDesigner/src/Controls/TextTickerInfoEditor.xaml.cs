namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextTickerInfoEditor.xaml
/// </summary>
public partial class TextTickerInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Property editor for a single scrolling ticker.
    /// </summary>
    public TextTickerInfoEditor()
    {
        InitializeComponent();
    }
}
