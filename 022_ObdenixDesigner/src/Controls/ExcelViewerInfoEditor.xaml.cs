namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ExcelViewerInfoEditor.xaml
/// </summary>
public partial class ExcelViewerInfoEditor : ControlEditorBase
{
    /// <summary>
    /// Only loads the XAML layout; all spreadsheet viewer fields are bound there.
    /// </summary>
    public ExcelViewerInfoEditor()
    {
        InitializeComponent();
    }
}
