namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for MultipleTextTickerInfoEditor.xaml
/// </summary>
public partial class MultipleTextTickerInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Editor shown when several scrolling tickers are selected at once.
    /// </summary>
    public MultipleTextTickerInfoEditor()
    {
        InitializeComponent();
    }
}
