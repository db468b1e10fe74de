using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ListViewMultiselectParts.xaml
/// </summary>
public partial class ListViewMultiselectParts : UserControl
{
    /// <summary>
    /// Plain user control holding the list fields shared by multiple selection editors.
    /// </summary>
    public ListViewMultiselectParts()
    {
        InitializeComponent();
    }
}
