using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ExcelViewerMultiselectParts.xaml
/// </summary>
public partial class ExcelViewerMultiselectParts : UserControl

{
    /// <summary>
    /// Plain user control holding the spreadsheet viewer fields shared by multiple selection
    /// editors.
    /// </summary>
    public ExcelViewerMultiselectParts()
    {
        InitializeComponent();
    }
}
