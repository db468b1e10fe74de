namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for MultipleExcelViewerInfoEditor.xaml
/// </summary>
public partial class MultipleExcelViewerInfoEditor : MultipleControlEditorBase
{
    /// <summary>
    /// Only loads the XAML layout; multiple selection handling comes from the base class.
    /// </summary>
    public MultipleExcelViewerInfoEditor()
    {
        InitializeComponent();
    }
}
